/*
 * Content languages an agent message can declare, including Unkown.
 */
namespace TeltaLix.IntelligentObjects.Agent
{
    public enum Language
    {
        Prolog,
        CSharp,
        Unkown
    }
}
