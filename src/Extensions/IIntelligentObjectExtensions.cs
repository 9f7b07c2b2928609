/*
 * Tells whether a facility object's type name is the agent type name from Constants.
 */
using SimioAPI;

namespace TeltaLix.Extensions
{
    public static class IIntelligentObjectExtensions
    {
        public static bool IsAgent(this IIntelligentObject intelligentObject)
        {
            return intelligentObject.TypeName == Constants.SimioObjectTypeNames.Agent;
        }
    }
}
