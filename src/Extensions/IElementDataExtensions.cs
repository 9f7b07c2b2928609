/*
 * Returns the part of an element's hierarchical display name before the first dot, the whole name
 * when there is no dot, or null for a null element.
 */
using SimioAPI;
using System.Linq;

namespace TeltaLix.Extensions
{
    public static class IElementDataExtensions
    {
        public static string GetElementTypeName(this IElementData agentRuntimeData)
        {
            if (agentRuntimeData == null) return null;

            // For "A.B.C" the result is "A". A name without dots, including an empty one, is
            // returned as it is.
            if (!agentRuntimeData.HierarchicalDisplayName.Contains('.')) return agentRuntimeData.HierarchicalDisplayName;

            return agentRuntimeData.HierarchicalDisplayName.Split('.')[0];
        }

    }
}
