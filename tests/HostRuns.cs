using System.IO;
using HostStandIn;

namespace TeltaLix.Tests
{
    /// <summary>
    /// Loads a model file from examples/ into the host stand-in with the add-in, as HostRun does.
    /// </summary>
    public static class HostRuns
    {
        public static DesignContext Load(string exampleFile, StringWriter log)
        {
            var directory = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "TeltaLix.slnx")))
            {
                directory = directory.Parent;
            }

            var design = DesignContext.Load(Path.Combine(directory.FullName, "examples", exampleFile), typeof(AgentLibraryAddIn).Assembly);
            design.Log = log;
            return design;
        }
    }
}
