using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TeltaLix.IntelligentObjects;
using TeltaLix.Types;
using HostStandIn;

namespace TeltaLix.Tests
{
    /// <summary>
    /// Loads a model file from examples/ into the host stand-in with the add-in, as HostRun does.
    /// </summary>
    public static class HostRuns
    {
        /// <summary>
        /// The position of a "move" or "finished" line of the host's trace.
        /// </summary>
        public static Vector2 Position(string[] line) => new Vector2(
            double.Parse(line[3].Substring(2), CultureInfo.InvariantCulture),
            double.Parse(line[4].Substring(2), CultureInfo.InvariantCulture));

        public static string ExamplePath(string exampleFile)
        {
            var directory = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "TeltaLix.slnx")))
            {
                directory = directory.Parent;
            }

            return Path.Combine(directory.FullName, "examples", exampleFile);
        }

        public static DesignContext Load(string exampleFile, StringWriter log)
        {
            var design = DesignContext.Load(ExamplePath(exampleFile), typeof(AgentLibraryAddIn).Assembly);
            design.Log = log;
            return design;
        }

        /// <summary>
        /// Runs a model of tests/Data with a fresh add-in context, as a run after the add-in's Execute,
        /// and returns the agents the run created.
        /// </summary>
        public static List<AgentBase> RunAgents(string dataFile, int entities = 3)
        {
            Run(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", dataFile), entities);
            return AgentLibraryAddIn.Context.ExecutionContext.AgentsInFreespace().ToList();
        }

        /// <summary>
        /// Runs a model file in this process with a fresh add-in context and the given number of entities.
        /// </summary>
        public static DesignContext Run(string modelFile, int entities)
        {
            var design = DesignContext.Load(modelFile, typeof(AgentLibraryAddIn).Assembly);
            design.Log = new StringWriter();
            design.ActiveModel.File.Entities[0].Count = entities;
            AgentLibraryAddIn.Context = new AgentSimulationContext(design);
            design.Run();
            return design;
        }

        /// <summary>
        /// Runs HostRun with the model file and arguments, as the README's start does, and returns what it printed.
        /// </summary>
        public static string Start(string exampleFile, string arguments)
        {
            return Mono(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "HostRun.exe"), $"\"{ExamplePath(exampleFile)}\" {arguments}");
        }

        /// <summary>
        /// Runs a program under Mono and returns what it printed.
        /// </summary>
        public static string Mono(string program, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("mono", $"\"{program}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
