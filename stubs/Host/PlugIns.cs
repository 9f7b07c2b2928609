// Stand-in for the simulation host: finds a plug-in's classes by their interfaces, as the host does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HostStandIn
{
    public static class PlugIns
    {
        /// <summary>
        /// One instance of every concrete class of the assembly that implements T, public or not.
        /// </summary>
        public static List<T> Find<T>(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(x => typeof(T).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract && x.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .OrderBy(x => x.FullName)
                .Select(x => (T)Activator.CreateInstance(x, true))
                .ToList();
        }
    }
}
