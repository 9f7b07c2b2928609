using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using HostStandIn;
using Newtonsoft.Json;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior;
using Xunit;

namespace TeltaLix.Tests
{
    public class AgentBehaviourTests
    {
        /// <summary>
        /// Builds the active model's state machine and applies it as the management window does.
        /// </summary>
        private static ModelStateMachine Build(DesignContext design)
        {
            // This assignment discards whatever context an earlier test left, so later reads of
            // AgentLibraryAddIn.Context in a test see only this design.
            AgentLibraryAddIn.Context = new AgentSimulationContext(design);
            var machine = new ModelStateMachine(design.ActiveModel);
            // The configuration is updated only when Build returns true. A chart with validation
            // errors is never applied, and BadChartsAreNotBuilt then expects no agents in free
            // space.
            if (machine.Build())
            {
                AgentLibraryAddIn.Context.ExecutionContext.UpdateConfiguration(new AgentConfiguration { ModelStateMachine = machine });
            }

            // The machine is returned whether or not it built, so callers can inspect
            // ValidationMessages.
            return machine;
        }

        /// <summary>
        /// Runs a one-agent chart: entry point to state A, then the given transitions and states.
        /// </summary>
        private static string RunChart(string items, out ModelStateMachine machine, string agentType = "Bot")
        {
            var log = new StringWriter();
            // Every chart enters at '#A', so the items must define a state with Id '#A'; all
            // callers pass State("A").
            items = "<Item Type='EntryPointShape' Id='#EP' /><Item Type='DiagramConnector' Begin='#EP' End='#A' />" + items;
            // Each '#word' token, '#' included, becomes the GUID formed from the 16-byte MD5 hash
            // of the token text. Equal tokens such as the Id '#A' and the End '#A' map to the same
            // GUID, so connectors still find their shapes. Any '#word' inside action code would be
            // replaced as well.
            var design = ChartModel(Regex.Replace(items, "#(\\w+)", x => new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(x.Value))).ToString()), log, agentType);
            // Build runs before Run, so the add-in context and the configuration are in place when
            // the simulation starts.
            machine = Build(design);
            design.Run();
            // Judging by the assertions, each log line starts with the simulation time, then a
            // kind such as state, event or move, then the text.
            return log.ToString();
        }

        /// <summary>
        /// The generic brackets are written as &amp;lt; and &amp;gt; because the action sits inside
        /// an XML attribute. Only A, B, C and D exist as model states in ChartModel, so a state
        /// with any other name would refer to a missing model state.
        /// </summary>
        private static string State(string name) =>
            $"<Item Type='StateShape' Id='#{name}' Name='{name}' EntryAction='SetStateValue(\"{name}\", GetStateValue&lt;double&gt;(\"{name}\") + 1);' />";

        /// <summary>
        /// A model with one agent of the given type whose chart holds the given items; its states A,
        /// B, C, D are counted in model states of the same names, beside a boolean state Flag.
        /// </summary>
        private static DesignContext ChartModel(string items, StringWriter log, string agentType)
        {
            var model = new ModelFile
            {
                Name = "Chart",
                RunLength = 0.01,
                States = { ["A"] = 0, ["B"] = 0, ["C"] = 0, ["D"] = 0, ["Flag"] = false },
                Objects =
                {
                    new ObjectFile
                    {
                        // The entity's Type names this same object, so the single entity runs this
                        // object's chart; the chart's properties get a fresh Id on every call.
                        Name = agentType,
                        Type = "AgentBase",
                        Properties = { ["StateChart"] = "<Diagram>" + items + "</Diagram>", ["AgentTypeStateChartProperties"] = "{ \"Id\": \"" + Guid.NewGuid() + "\" }" }
                    }
                },
                Entities = { new EntityFile { Type = agentType, Behavior = "Agent" } }
            };
            // DesignContext.Load takes a file path together with the add-in's assembly, so the
            // project is first serialized to a temporary JSON file.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(new ProjectFile { Models = { model } }));
            var design = DesignContext.Load(file, typeof(AgentLibraryAddIn).Assembly);
            // The log is attached after loading, so Build and Run write into the writer that
            // RunChart returns as text.
            design.Log = log;
            return design;
        }

        [Fact]
        public void EveryAgentFollowsItsChart()
        {
            var log = new StringWriter();
            var design = HostRuns.Load("agents.json", log);
            // Errors must be ruled out first, because with any error Build would not update the
            // configuration and the run below would test nothing.
            Assert.DoesNotContain(Build(design).ValidationMessages, x => x.Level == ValidationMessageLevel.Error);
            design.Run();
            var text = log.ToString();
            var lines = text.Split('\n').ToList();

            // The spaces around "error" make this match a log kind named error rather than the
            // word inside other text.
            Assert.DoesNotContain(" error ", text);
            // The "0.0000" prefix requires both starts to be counted at simulation time zero.
            Assert.Contains("0.0000 state Agents.Started = 2", text);
            Assert.Contains("move Walker.1 x=2.000 z=2.000", text);
            // This matches lines ending with the event text and requires exactly two Arrived
            // events.
            Assert.Equal(2, lines.Count(x => x.EndsWith("event Agents.Arrived")));
            Assert.Contains("state Agents.Pinged = 2", text);
            Assert.Contains("state Agents.BusyEntered = 1", text);
            Assert.Contains("state Agents.Linger = 1", text);
            Assert.Contains("finished Walker.2 x=10.000 z=4.000 velocity=0", text);
            Assert.Contains("state Agents.Finished = 1", text);

            // Deep history goes back to the leaf left for the pause, shallow history to Inner's start.
            var leaf = new Func<string, bool>(x => x.Contains("state Agents.Work =") || x.Contains("state Agents.Rest ="));
            var paused = lines.FindIndex(x => x.Contains("state Agents.Pause = 1"));
            var deep = lines.FindIndex(x => x.Contains("state Agents.DeepHistory = 1"));
            var shallow = lines.FindIndex(x => x.Contains("state Agents.ShallowHistory = 1"));
            // Split(' ')[2] is the third field of a line, for example "Agents.Work" in "t state
            // Agents.Work = n". The last leaf entered before the pause and the first one entered
            // after deep history must therefore be the same state.
            Assert.Equal(lines.Take(paused).Last(leaf).Split(' ')[2], lines.Skip(deep).First(leaf).Split(' ')[2]);
            Assert.Contains("state Agents.Work =", lines.Skip(shallow).First(leaf));

            var data = AgentLibraryAddIn.Context.ExecutionContext.GlobalData;
            // InRange is inclusive at both ends, so this also fails whenever BeforeSteps is below
            // 10.
            Assert.InRange(data.Get<int>("Steps"), 10, data.Get<int>("BeforeSteps"));
        }

        /// <summary>
        /// Each case is added to states A and B and to RunChart's entry point. The first case thus
        /// makes two entry points, and in the second, branch C gets two transitions of which
        /// neither has a type or guard. The message must match exactly and be at Error level.
        /// </summary>
        [Theory]
        [InlineData("<Item Type='EntryPointShape' Id='#E2' /><Item Type='DiagramConnector' Begin='#E2' End='#B' />", "No more than one EntryPoint is allowed.")]
        [InlineData("<Item Type='BranchStateShape' Id='#C' /><Item Type='TransitionConnector' Id='#T1' Begin='#C' End='#A' /><Item Type='TransitionConnector' Id='#T2' Begin='#C' End='#B' />", "For Branch is only one Default-Transition allowed.")]
        [InlineData("<Item Type='HistoryStateShape' Id='#H' Name='H' />", "History state must live within a composite state.")]
        [InlineData("<Item Type='CompositeStateShape' Id='#C'><Item Type='HistoryStateShape' Id='#H' /></Item><Item Type='TransitionConnector' Id='#T1' Begin='#H' End='#A' />", "Outgoing transitions are not allowed for history state.")]
        public void BadChartsAreNotBuilt(string items, string message)
        {
            RunChart(State("A") + State("B") + items, out var machine);

            Assert.Contains(machine.ValidationMessages, x => x.Message == message && x.Level == ValidationMessageLevel.Error);
            Assert.Empty(AgentLibraryAddIn.Context.ExecutionContext.AgentsInFreespace());
        }

        [Fact]
        public void MessagesMatchByTypeParticularContentAndExpression()
        {
            // T4 is an internal timeout on A. The "sent" flag lets it send the six messages to the
            // agent itself only on its first firing, and later firings return early. Being
            // internal it does not re-enter A, which is why "A = 1" appears once before "B = 1".
            // Substring after "Chart." plus its 6 characters turns each log line into text such as
            // "A = 1".
            var log = RunChart(
                State("A") + State("B") + State("C")
                + "<Item Type='TransitionConnector' Id='#T1' Begin='#A' End='#B' TransitionType='Message' MessageType='int' />"
                + "<Item Type='TransitionConnector' Id='#T2' Begin='#B' End='#C' TransitionType='Message' MessageType='string' MessageFireTransition='OnParticularMessage' Message='\"go\"' />"
                + "<Item Type='TransitionConnector' Id='#T3' Begin='#C' End='#A' TransitionType='Message' MessageType='string' MessageFireTransition='TrueExpression' MessageTrueExpression='((string)msg.Content).StartsWith(\"x\")' />"
                + "<Item Type='TransitionConnector' Id='#T4' Begin='#A' End='#A' TransitionType='Timeout' Timeout='0' InternalTransition='true' Action='if (Get&lt;int&gt;(\"sent\") == 0) { Set(\"sent\", 1); } else return; foreach (var m in new object[] { \"go\", 5, \"stop\", \"go\", \"y\", \"xy\" }) Agent.Send(m, Agent);' />",
                out var machine);

            // "go" comes before any int and is lost; 5 leads to B, "stop" is not "go", "go" leads to C, "y" does not start with x, "xy" does.
            Assert.Equal(new[] { "A = 1", "B = 1", "C = 1", "A = 2" }, log.Split('\n').Where(x => x.Contains(" state ")).Select(x => x.Substring(x.IndexOf("Chart.") + 6)));
        }

        [Fact]
        public void AnAgentTypeWhoseNameStartsInLowerCaseRunsItsChart()
        {
            // Passing "bot" names both the agent object and the entity type in lower case. The
            // chart counts as running once A's entry action logs "A = 1".
            var log = RunChart(State("A"), out _, "bot");

            Assert.Contains("state Chart.A = 1", log);
        }

        [Fact]
        public void ABooleanStateReadsItsCurrentValue()
        {
            // Flag starts false in ChartModel, so A becomes 1 only if GetStateValue reads the
            // value just set and not the initial false.
            var log = RunChart("<Item Type='StateShape' Id='#A' Name='A' EntryAction='SetStateValue(\"Flag\", true); SetStateValue(\"A\", GetStateValue&lt;bool&gt;(\"Flag\") ? 1 : 0);' />", out _);

            Assert.Contains("state Chart.A = 1", log);
        }

        [Fact]
        public void ACompositesTimeoutLeavesItAndDeepHistoryBesideTheLeavesReturnsToTheLastOne()
        {
            // A traced run: A is entered (A = 1). T1 moves at once to K, whose entry point leads
            // to B (B = 1), and T2 moves at once to C (C = 1). After 0.1 minute in K, T3 leaves
            // for D (D = 1), and 0.1 minute later T4 targets the deep history, which returns to C
            // (C = 2) rather than to K's start B. Take(5) ignores whatever follows.
            var log = RunChart(
                State("A") + State("D")
                + "<Item Type='CompositeStateShape' Id='#K'><Item Type='EntryPointShape' Id='#KE' /><Item Type='DiagramConnector' Begin='#KE' End='#B' />"
                + State("B") + State("C") + "<Item Type='HistoryStateShape' Id='#H' IsDeep='true' /></Item>"
                + "<Item Type='TransitionConnector' Id='#T1' Begin='#A' End='#K' TransitionType='Timeout' Timeout='0' />"
                + "<Item Type='TransitionConnector' Id='#T2' Begin='#B' End='#C' TransitionType='Timeout' Timeout='0' />"
                + "<Item Type='TransitionConnector' Id='#T3' Begin='#K' End='#D' TransitionType='Timeout' Timeout='0.1' TimeoutUnit='Minutes' />"
                + "<Item Type='TransitionConnector' Id='#T4' Begin='#D' End='#H' TransitionType='Timeout' Timeout='0.1' TimeoutUnit='Minutes' />",
                out _);
            Assert.Equal(new[] { "A = 1", "B = 1", "C = 1", "D = 1", "C = 2" }, log.Split('\n').Where(x => x.Contains(" state ")).Take(5).Select(x => x.Substring(x.IndexOf("Chart.") + 6)));
        }

        [Fact]
        public void TimeoutsWaitInTheirUnitAndGuardsHoldTransitionsBack()
        {
            // B is entered once, so the guard B > 1 stays false and T3 never fires. T2, with a
            // rate of 0, must not fire either, since "Chart.C" may not appear anywhere in the log.
            var log = RunChart(
                State("A") + State("B") + State("C")
                + "<Item Type='TransitionConnector' Id='#T1' Begin='#A' End='#B' TransitionType='Timeout' Timeout='0.1' TimeoutUnit='Minutes' />"
                + "<Item Type='TransitionConnector' Id='#T2' Begin='#B' End='#C' TransitionType='Rate' Rate='0' />"
                + "<Item Type='TransitionConnector' Id='#T3' Begin='#B' End='#C' TransitionType='Condition' Condition='true' HasGuard='true' Guard='GetStateValue&lt;double&gt;(\"B\") &gt; 1' />",
                out var machine);

            // 6 seconds are 0.00167 hours; the agent sees it at its next 0.5 s step.
            var entered = log.Split('\n').Single(x => x.Contains("state Chart.B = 1"));
            // The range is about 0.001667 to 0.001806 hours. The invariant culture matches the '.'
            // decimal point in the log's time field, whatever the machine's culture.
            Assert.InRange(double.Parse(entered.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 6 / 3600.0, 6.5 / 3600.0);
            Assert.DoesNotContain("Chart.C", log);
        }
    }
}
