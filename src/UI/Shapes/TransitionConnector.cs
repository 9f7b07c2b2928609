using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraDiagram;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType;

namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// A transition of a chart, from its begin state to its end state, with one runtime per agent.
    /// </summary>
    public class TransitionConnector : SimioAgentState, ITransition, IDiagramConnector
    {
        /// <summary>
        /// Holds one runtime per agent instance, under the dictionary's default key equality for
        /// AgentBase. Nothing here ever removes an entry.
        /// </summary>
        private readonly Dictionary<AgentBase, ITransitionRuntime> runtimes = new Dictionary<AgentBase, ITransitionRuntime>();

        public DiagramItem BeginItem { get; set; }
        public DiagramItem EndItem { get; set; }

        public IState SourceState => BeginItem as IState;
        public IState DestinationState => EndItem as IState;

        /// <summary>
        /// Only a transition from a state back to itself may stay inside the state.
        /// </summary>
        public bool CanInternalTransition => SourceState != null && SourceState == DestinationState;
        public bool InternalTransition { get; set; }

        public TransitionType TransitionType { get; set; }
        public string Timeout { get; set; }
        public TimeoutUnit TimeoutUnit { get; set; } = TimeoutUnit.Seconds;
        public string Rate { get; set; }
        public RateUnit RateUnit { get; set; } = RateUnit.PerHour;
        public MessageFireTransition MessageFireTransition { get; set; }
        public bool HasGuard { get; set; }
        public bool IsFromBranch => SourceState is IBranchState;
        public bool IsBranchCondition { get; set; }

        public ITransitionRuntime CreateRuntime(AgentBase agent)
        {
            var runtime = new TransitionRuntime(this);
            // The indexer overwrites any earlier entry. Calling again for the same agent replaces
            // its runtime, dropping the old action, arguments and schedule.
            runtimes[agent] = runtime;
            return runtime;
        }

        /// <summary>
        /// Returns null for an agent that CreateRuntime has not yet seen.
        /// </summary>
        public ITransitionRuntime GetRuntime(AgentBase agent) => runtimes.TryGetValue(agent, out var runtime) ? runtime : null;

        private class TransitionRuntime : ITransitionRuntime
        {
            private readonly TransitionConnector transition;
            private Action action;
            private Action<CommunicationMessage> messageAction;

            public TransitionRuntime(TransitionConnector transition)
            {
                this.transition = transition;
            }

            public List<object> TransitionArguments { get; } = new List<object>();

            /// <summary>
            /// MaxValue stands for "not scheduled". It remains so for transitions that are neither
            /// Timeout nor Rate.
            /// </summary>
            public DateTime ScheduledTime { get; private set; } = DateTime.MaxValue;

            public bool GuardDisabled { get; set; }

            public void SetAction(Action action)
            {
                // The two setters exclude each other: setting one clears the other, so
                // ExecuteAction runs whichever was set last.
                this.action = action;
                messageAction = null;
            }

            public void SetAction(Action<CommunicationMessage> actionCommunicationMessage)
            {
                messageAction = actionCommunicationMessage;
                action = null;
            }

            /// <summary>
            /// A message action gets the message that fired the transition.
            /// </summary>
            public void ExecuteAction()
            {
                if (messageAction != null)
                {
                    // Passes the first CommunicationMessage among the arguments, or null when
                    // there is none.
                    messageAction(TransitionArguments.OfType<CommunicationMessage>().FirstOrDefault());
                }
                else
                {
                    // When neither kind of action has been set, nothing runs.
                    action?.Invoke();
                }
            }

            /// <summary>
            /// A timeout is due the compiled timeout after now, in its unit; a rate after an
            /// exponential draw with the compiled rate per its unit. Other transitions are not timed.
            /// </summary>
            public void Schedule(CodeProvider codeProvider, AgentTypeBase agentTypeBase)
            {
                var now = AgentLibraryAddIn.Context.ExecutionContext.CurrentTime;
                // For other transition types, ScheduledTime keeps whatever value it already had.
                if (transition.TransitionType == TransitionType.Timeout)
                {
                    // Fetches the compiled script registered under this transition's Id and the
                    // name "Timeout", and runs it at once to get the number.
                    var timeout = codeProvider.GetAction<double>(agentTypeBase, transition.Id, nameof(Timeout))();
                    // The unit's numeric enum value is used as milliseconds per unit. For example,
                    // a unit worth 1000 turns a timeout of 2.5 into 2500 ms after the current
                    // simulation time.
                    ScheduledTime = now.AddMilliseconds(timeout * (long)transition.TimeoutUnit);
                }
                else if (transition.TransitionType == TransitionType.Rate)
                {
                    var rate = codeProvider.GetAction<double>(agentTypeBase, transition.Id, nameof(Rate))();
                    var random = AgentLibraryAddIn.Context.ExecutionContext.GlobalData.Random;
                    // This is an exponential draw, −ln(1−U)/rate, in the rate's time unit scaled
                    // by the unit's numeric value. With rate 2 and U = 0.5, it gives ln 2 / 2 ≈
                    // 0.347 units. A rate of zero or below never fires and leaves MaxValue.
                    ScheduledTime = rate > 0 ? now.AddMilliseconds(-Math.Log(1 - random.GetUniform(0, 1)) / rate * (long)transition.RateUnit) : DateTime.MaxValue;
                }
            }
        }
    }
}
