/*
 * Checks the agent add-in's window and simulation context. Two tests run the WindowDriver
 * executable on a model file and match its printed lines: the window count, the listed agent
 * types, the change counts while hidden and shown, and the messages after Start. The third test
 * builds a context directly on a two-model project and records ModelChanged and ActiveModelChanged
 * events, sleeping a second after each step so the listeners can report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HostStandIn;
using SimioAPI;
using Xunit;

namespace TeltaLix.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Runs the window driver, which executes the add-in in a process of its own as the host does.
        /// </summary>
        private static string Drive(string modelFile)
        {
            // The path climbs three levels from the test output folder to the driver's Debug net48
            // build, so that build must exist before these tests run.
            var driver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "WindowDriver", "bin", "Debug", "net48", "WindowDriver.exe");
            return HostRuns.Mono(driver, $"\"{modelFile}\"");
        }

        [Fact]
        public void StartBuildsAppliesAndRunsTheChartsOfTheModel()
        {
            var output = Drive(HostRuns.ExamplePath("agents.json"));

            // The hidden window counts no ModelChanged after a move, but the count reaches 2 once
            // the add-in is executed again and the model moves.
            Assert.Contains("windows 1\nagent types Walker\nhidden True, changes 0\nshown True, changes 2\n", output);
            Assert.Contains("state Agents.Started = 2", output);
            Assert.Contains("finished Walker.2", output);
            Assert.DoesNotContain(" error ", output);
        }

        [Fact]
        public void AChartWithTwoEntryPointsShowsTheErrorAndDoesNotRun()
        {
            var output = Drive(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "badchart.json"));

            Assert.Contains("message Error: Agenttype 'Bot': No more than one EntryPoint is allowed.", output);
            Assert.DoesNotContain(" end ", output);
        }

        [Fact]
        public void ListenersReportTheFirstModelsEachChangedModelAndASwitch()
        {
            var design = HostRuns.Load("agents.json", new StringWriter());
            design.Project.Models.Add(DesignContext.Load(HostRuns.ExamplePath("pong.json"), design.AddInAssembly).Project.Models[0]);
            var context = new AgentSimulationContext(design);
            var changed = new List<IModel>();
            var switches = 0;
            context.ModelChanged += (sender, e) => { lock (changed) changed.Add(e.Model); };
            context.ActiveModelChanged += (sender, e) => Interlocked.Increment(ref switches);

            // Without xunit's context, which would wait for the endless listeners to end.
            SynchronizationContext.SetSynchronizationContext(null);
            context.Run();
            Thread.Sleep(1000);
            // Run alone yields one ModelChanged with a null model and one switch.
            Assert.Equal(new IModel[] { null }, changed);
            Assert.Equal(1, switches);

            var moved = design.ActiveModel.Objects[0];
            moved.Location = new FacilityLocation(1, 0, 1);
            Thread.Sleep(1000);
            // Moving an object adds the active model itself as the second entry.
            Assert.Equal(new IModel[] { null, design.ActiveModel }, changed);

            design.ActiveModel = design.Project.Models[1];
            Thread.Sleep(1000);
            // Switching the active model adds a switch but no further ModelChanged, so the list
            // stays at two entries.
            Assert.Equal(2, switches);
            Assert.Equal(2, changed.Count);
            context.Stop();
        }
    }
}
