/*
 * Turns a state chart saved on an agent type shape into a Stateless machine for one agent. The
 * constructor loads the diagram and keeps its non-ignored states and transitions.
 * ValidateBeforeBuild checks the chart's structure, BuildCode emits a class through CodeProvider,
 * and Build wires states, transitions, guards and generated actions into a new machine, wrapped in
 * Runtime. The machine starts in a placeholder state and reaches the chart's entry state when
 * Runtime.Run fires a placeholder trigger. After each transition a handler runs the trigger's
 * action, passes through history states and records visited states for them.
 */
using DevExpress.XtraDiagram;

using ImpromptuInterface;
using ImpromptuInterface.Dynamic;

using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType;
using TeltaLix.UI;
using TeltaLix.UI.Shapes;

using Stateless;
using Stateless.Reflection;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using static TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.CodeProvider;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    /// <summary>
    /// Owns the diagram control it loads, which Dispose releases.
    /// </summary>
    public class AgentStateMachine : IDisposable
    {
        private readonly IAgentType agentTypeShape;
        private readonly CodeProvider codeProvider;
        private readonly List<IState> stateList;
        private readonly List<ITransition> transitionList;
        private readonly List<ValidationMessage> validationResult = new List<ValidationMessage>();
        private readonly DiagramControlEx _diagramControl;

        public AgentStateMachine(IAgentType agentTypeShape, CodeProvider codeProvider)
        {
            this.agentTypeShape = agentTypeShape;
            this.codeProvider = codeProvider;
            // The diagram has to be loaded before the two lists below, because both are read from
            // it.
            this._diagramControl = LoadStateChart();
            this.stateList = this._diagramControl.States.Where((x) => !x.Ignore).ToList();
            // Transitions come from all diagram items, not only from the kept states, so a
            // transition can be listed even when its ends are missing.
            this.transitionList = this._diagramControl.Items.OfType<ITransition>().Where((x) => !x.Ignore).ToList();
        }

        public IReadOnlyCollection<ValidationMessage> ValidationResult => this.validationResult.AsReadOnly();

        /// <summary>
        /// Clears earlier messages, then collects warnings and errors. It returns true when no
        /// message has Error level, so warnings alone still pass. The messages stay readable
        /// through ValidationResult until the next call.
        /// </summary>
        public bool ValidateBeforeBuild()
        {
            this.validationResult.Clear();

            foreach (var ep in this._diagramControl.Items.OfType<IEntryPoint>().Where((x) => x.State == null))
            {
                this.validationResult.Add(new ValidationMessage(
                    $"EntryPoint '{ep}'",
                    "Hanging entry point.",
                    ValidationMessageLevel.Warning));
            }

            // An initial state pointer is reported when the state it points at has no super state.
            foreach (var ep in this._diagramControl.Items.OfType<IEntryPoint>().Where((x) => x.IsInitialStatePointer && x.State != null && x.State.SuperState == null))
            {
                this.validationResult.Add(new ValidationMessage(
                    $"EntryPoint '{ep}'",
                    "Hanging initial state pointer.",
                    ValidationMessageLevel.Warning));
            }

            foreach (var transition in this._diagramControl.Items.OfType<ITransition>().Where((x) => x.DestinationState == null || x.SourceState == null))
            {
                this.validationResult.Add(new ValidationMessage(
                    $"Transition '{transition}'",
                    "Hanging transition.",
                    ValidationMessageLevel.Warning));
            }

            foreach (var branch in this.stateList.OfType<IBranchState>())
            {
                // A branch may have at most one transition without a branch condition, which acts
                // as its default.
                if (branch.Transitions.Count(x => !x.IsBranchCondition) > 1)
                    this.validationResult.Add(new ValidationMessage(
                      $"Branch '{branch}'",
                      "For Branch is only one Default-Transition allowed.",
                      ValidationMessageLevel.Error));
            }

            foreach (var historyState in this.stateList.OfType<IHistoryState>())
            {
                if(historyState.SuperState == null)
                    this.validationResult.Add(new ValidationMessage(
                        $"HistoryState '{historyState}'",
                        "History state must live within a composite state.",
                        ValidationMessageLevel.Error));

                if (historyState.Transitions.Any())
                    this.validationResult.Add(new ValidationMessage(
                        $"HistoryState '{historyState}'",
                        "Outgoing transitions are not allowed for history state.",
                        ValidationMessageLevel.Error));
            }

            // Only kept states are counted. A chart with no states passes this check, because a
            // missing entry point is an error only when states exist.
            int epCount = this.stateList.Count(x => x.IsEntryPointState);

            if (epCount == 0 && this.stateList.Any())
            {
                this.validationResult.Add(new ValidationMessage(
                    $"Agenttype '{this.agentTypeShape.Name}'",
                    "One entry point is required.",
                    ValidationMessageLevel.Error));
            }
            else if (epCount > 1)
            {
                this.validationResult.Add(new ValidationMessage(
                    $"Agenttype '{this.agentTypeShape.Name}'",
                    "No more than one EntryPoint is allowed.",
                    ValidationMessageLevel.Error));
            }

            foreach (var compoundState in this.stateList.OfType<ICompositeState>())
            {
                if (compoundState.SubStates.Count(x => x.IsInitialState) > 1)
                    this.validationResult.Add(new ValidationMessage(
                        $"CompositeState '{compoundState}'",
                        "Too many initial state pointers for composite state.",
                        ValidationMessageLevel.Error));
            }

            return !this.validationResult.Any((ValidationMessage x) => x.Level == ValidationMessageLevel.Error);
        }

        public bool IsEmpty => !this.stateList.Any();

        /// <summary>
        /// Always returns true. An empty chart generates no class.
        /// </summary>
        public bool BuildCode()
        {
            if (!this.IsEmpty)
                this.CreateClass();

            return true;
        }

        /// <summary>
        /// Each call creates a new generated instance and a new machine, so every agent gets its
        /// own. History, however, is recorded on this chart's state objects, which all machines
        /// built by this instance share.
        /// </summary>
        public Runtime Build(AgentBase agent)
        {
            AgentTypeBase instance = this.codeProvider.CreateAgentTypeBase(this.agentTypeShape, agent);

            // An empty dynamic proxy acts as the placeholder start state, separate from every
            // diagram state.
            IState initialState = new
            {
            }.ActLike<IState>();

            var machine = new StateMachine<IState, ITransition>(initialState);

            // The placeholder trigger's GetRuntime returns null, so the transition handler runs no
            // action for the first fire.
            var initialDummyTransition = new
            {
                GetRuntime = Return<ITransitionRuntime>.Arguments<AgentBase>(_ => null),
            }.ActLike<ITransition>();

            Runtime runtime = new Runtime(agent, this.codeProvider, machine, initialDummyTransition, instance);

            // With no states the machine keeps only the placeholder state, which is configured
            // with no transitions.
            if (this.stateList.Any())
            {
                IEntryPoint entryPoint = this.GetEntryPoint();

                machine.OnTransitioned((transition) =>
                {
                    var trigger = transition?.Trigger;

                    // Runs the action bound to the trigger's runtime for this agent, if there is
                    // one.
                    trigger?.GetRuntime(agent)?.ExecuteAction();

                    //Update states in case of history state
                    if (machine.State is IHistoryState)
                    {
                        // The history state's own switch comes before the triggers of its super states.
                        var lastHistoryTransition = machine.PermittedTriggers.First();

                        // Firing the switch from inside the handler moves to the remembered
                        // target. The return skips recording the history state itself, and the
                        // target gets its own pass through this handler.
                        machine.Fire(lastHistoryTransition);
                        return;
                    }

                    ICompositeState superState = machine.State.SuperState;

                    if (superState != null)
                    {
                        // Shallow and deep history at the direct parent remember the leaf that
                        // was entered.
                        foreach (var historyShape in superState.SubStates.OfType<IHistoryState>())
                        {
                            historyShape.MostRecentlyVisitedState = machine.State;
                            historyShape.MostRecentlyDeepVisitedState = machine.State;
                        }

                        // Example: leaf L inside composite B inside composite A. A history state
                        // in B records L as both shallow and deep. A history state in A records B
                        // as shallow and L as deep.
                        ICompositeState lastSubState = superState;

                        while (superState.SuperState != null)
                        {
                            superState = superState.SuperState;

                            foreach (var historyShape in superState.SubStates.OfType<IHistoryState>())
                            {
                                historyShape.MostRecentlyVisitedState = lastSubState;
                                historyShape.MostRecentlyDeepVisitedState = machine.State;
                            }

                            lastSubState = superState;
                        }
                    }
                });

                // The entry point's action runs once, when the placeholder state is left during
                // Run and before the entry state is entered.
                var entryPointAction = this.codeProvider.GetAction(instance, entryPoint, nameof(SimioAgentState.Action));

                var entryPointState = this.GetEntryPointState();

                var entryPointConfiguration = machine.Configure(initialState)
                .OnExit(() => entryPointAction())
                .PermitIf(initialDummyTransition, entryPointState);

                foreach (var state in this.stateList)
                {
                    var stateConfiguration = machine.Configure(state);

                    // An action state runs its action on entry. A final state then runs the
                    // OnDestroy hook, and afterwards the triggers leaving the state are scheduled.
                    if (state is IActionState)
                    {
                        var transitionAction = this.codeProvider.GetAction(instance, state, nameof(SimioAgentState.Action));

                        stateConfiguration.OnEntry(() =>
                         {
                             transitionAction();

                             if (state is IFinalState finalState)
                             {
                                 runtime.ExecuteOnDestroy();
                             }

                             runtime.ScheduleCurrentTriggers(state);
                         });
                    }
                    else if (state is IEntryExitState)
                    {
                        // Entry/exit states, composites among them, get separate entry and exit
                        // actions. Scheduling happens after the entry action.
                        var entryAction = this.codeProvider.GetAction(instance, state, nameof(SimioAgentState.EntryAction));

                        stateConfiguration.OnEntry(() =>
                        {
                            entryAction();

                            // The same for a composite state, which is entered only from
                            // outside, so its own timed and rate transitions count from then.
                            runtime.ScheduleCurrentTriggers(state);
                        });

                        var exitAction = this.codeProvider.GetAction(instance, state, nameof(SimioAgentState.ExitAction));

                        stateConfiguration.OnExit(() =>
                        {
                            exitAction();
                        });
                    }

                    if (state is IHistoryState)
                    {
                        var historyStateSwitch = new
                        {
                            Runtime = (ITransitionRuntime)null
                        }.ActLike<ITransition>();

                        // The target is chosen when the switch fires. A deep history uses the last
                        // leaf and a shallow one the last child of its composite; both fall back
                        // to the composite's initial state. The choice then goes through
                        // GetInnerState, like ordinary destinations.
                        stateConfiguration.PermitDynamic(historyStateSwitch, () =>
                            {
                                IHistoryState historyState = (IHistoryState)machine.State;

                                ICompositeState compoundState = historyState.SuperState;

                                IState targetState;

                                if (historyState.IsDeep)
                                {
                                    targetState = historyState.MostRecentlyDeepVisitedState ?? compoundState.InitialState;
                                }
                                else
                                {
                                    targetState = historyState.MostRecentlyVisitedState ?? compoundState.InitialState;
                                }

                                return targetState.GetInnerState();
                            });
                    }

                    ICompositeState superState = state.SuperState;

                    if (superState != null)
                    {
                        // Declaring the superstate makes the composite's transitions apply to its
                        // substates. Leaving or entering through composite boundaries also runs
                        // their exit and entry actions.
                        stateConfiguration.SubstateOf(superState);
                    }

                    // Transitions without a destination are skipped here, so hanging transitions
                    // get no configuration.
                    foreach (var transition in state.Transitions.Where((x) => !x.Ignore).Where((x) => x.DestinationState != null))
                    {
                        {
                            // Each transition gets a runtime for this agent, which holds its
                            // action, schedule and arguments.
                            var transitionRuntime = transition.CreateRuntime(agent);

                            // The guard's generated code is looked up on each evaluation. A
                            // runtime with the guard disabled always passes.
                            Func<bool> guard = transition.HasGuard ? () =>
                            {
                                if (transitionRuntime.GuardDisabled)
                                    return true;

                                var guardAction = this.codeProvider.GetAction<bool>(instance, transition.Id, nameof(SimioAgentState.Guard));
                                return guardAction();
                            } : () =>
                                {
                                    return true;
                                };

                            if (transition.CanInternalTransition)
                            {
                                if (transition.InternalTransition)
                                {
                                    // An internal transition keeps the state and runs no entry or
                                    // exit actions, only its own (Stateless does not report it as
                                    // transitioned); re-entry runs both.
                                    stateConfiguration.InternalTransitionIf(transition, _ => guard(), () => transitionRuntime.ExecuteAction());
                                }
                                else
                                {
                                    // Re-entry exits and re-enters the state, so its entry action
                                    // and trigger scheduling run again.
                                    stateConfiguration.PermitReentryIf(transition, () => guard());
                                }
                            }
                            else
                            {
                                // Other transitions target the destination after GetInnerState,
                                // the same mapping used for the entry state and history targets.
                                IState toState = transition.DestinationState.GetInnerState();
                                stateConfiguration.PermitIf(transition, toState, () => guard());
                            }
                        }

                        if (transition.TransitionType == TransitionType.Message)
                        {
                            // The message action is compiled on the first message only. It then
                            // replaces itself with the compiled delegate and calls ExecuteAction,
                            // which now runs that delegate; later messages skip the compilation.
                            transition.GetRuntime(agent).SetAction((CommunicationMessage message) =>
                            {
                                var messageAction = this.codeProvider.GetAction(instance, transition, nameof(SimioAgentState.Action), message);
                                transition.GetRuntime(agent).SetAction((CommunicationMessage communicationMessage) => messageAction(communicationMessage));
                                transition.GetRuntime(agent).ExecuteAction();
                            });
                        }
                        else
                        {
                            // Non-message actions are compiled while the machine is built.
                            var action = this.codeProvider.GetAction(instance, transition, nameof(SimioAgentState.Action));
                            transition.GetRuntime(agent).SetAction(() => action());
                        }
                    }
                }
            }

            return runtime;
        }

        private IEntryPoint GetEntryPoint()
        {
            // Single throws unless exactly one kept state is the entry point state. This matches
            // what ValidateBeforeBuild requires, so validation has to pass first.
            return this.stateList.Single(x => x.IsEntryPointState).EntryPoint;
        }

        private IState GetEntryPointState()
        {
            return this.stateList.Single(x => x.IsEntryPointState).GetInnerState();
        }

        private void CreateClass()
        {
            // The class is filled in order: global methods, entry point, each state, each
            // transition, then the agent type getter.
            using (var agentTypeClass = this.codeProvider.AddAgentTypeClass(this.agentTypeShape.Name))
            {
                agentTypeClass.AddGlobalMethods(this.agentTypeShape);

                agentTypeClass.AddEntryPoint(this.GetEntryPoint());

                foreach (var state in this.stateList)
                {
                    agentTypeClass.AddState(state);
                }

                foreach (var transition in this.transitionList)
                {
                    agentTypeClass.AddTransition(transition);
                }

                agentTypeClass.AddAgentTypes(this.codeProvider.BuildAgentTypeGetter());
            }
        }

        /// <summary>
        /// Matches the agent's element type name to the name of the shape's agent object, with
        /// ordinal comparison.
        /// </summary>
        public bool CanRunFor(AgentBase agent) => string.Equals(agent.ElementTypeName, this.agentTypeShape.Agent.ObjectName);

        private DiagramControlEx LoadStateChart()
        {
            var result = new DiagramControlEx();

            string content = this.agentTypeShape.LoadStateChart();

            // Empty content leaves an empty diagram, which makes IsEmpty true.
            if (!string.IsNullOrEmpty(content))
            {
                using (var dataStream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                {
                    result.LoadDocument(dataStream);
                }
            }

            return result;
        }

        public void Dispose()
        {
            this._diagramControl?.Dispose();
        }

        /// <summary>
        /// Holds one agent's machine together with its generated instance, and runs generated
        /// members against them.
        /// </summary>
        public class Runtime
        {
            private readonly StateMachine<IState, ITransition> machine;
            private readonly Script.AgentType.AgentTypeBase agentTypeBase;
            private readonly ITransition initialDummyTransition;
            private readonly CodeProvider codeProvider;
            private readonly AgentBase agent;
            /// <summary>
            /// Read from the machine on first use and cached, which relies on configuration being
            /// finished before any state is entered.
            /// </summary>
            private StateMachineInfo stateMachineInfo;

            public Runtime(
                AgentBase agent,
                CodeProvider codeProvider,
                StateMachine<IState, ITransition> machine,
                ITransition initialDummyTransition,
                Script.AgentType.AgentTypeBase agentTypeBase)
            {
                this.agent = agent;
                this.codeProvider = codeProvider;
                this.machine = machine;
                this.initialDummyTransition = initialDummyTransition;

                this.agentTypeBase = agentTypeBase;
            }

            public Runtime Run()
            {
                // Leaving the placeholder runs the entry point action, then enters the chart's
                // entry state.
                this.machine.Fire(this.initialDummyTransition);

                return this;
            }

            private IEnumerable<ITransition> GetCurrentTriggers(IState state)
            {
                if (this.stateMachineInfo == null)
                {
                    this.stateMachineInfo = this.machine.GetInfo();
                }

                // The state is found by reference among the configured states; Single throws if it
                // is not configured.
                StateInfo currentState = this.stateMachineInfo.States.Single((x) => x.UnderlyingState == state);

                foreach (var item in currentState.Transitions)
                {
                    yield return (ITransition)item.Trigger.UnderlyingTrigger;
                }
            }

            /// <summary>
            /// Schedules the transitions leaving the state just entered, a leaf or a composite state;
            /// the machine's current state is always a leaf.
            /// </summary>
            public void ScheduleCurrentTriggers(IState state)
            {
                foreach (var transition in this.GetCurrentTriggers(state))
                {
                    // A history state's switch has no runtime and is never timed.
                    transition.GetRuntime(this.agent)?.Schedule(this.codeProvider, this.agentTypeBase);
                }
            }

            public IState CurrentState => this.machine.State;

            public IEnumerable<ITransition> GetPermittedTransitions()
            {
                // The list is copied before it is used. Reading PermittedTriggers evaluates
                // guards, and each permitted trigger's stored arguments are then cleared.
                var result = this.machine.PermittedTriggers.ToList();

                foreach (var permittedTrigger in result)
                {
                    permittedTrigger.GetRuntime(this.agent).TransitionArguments.Clear();
                }

                return result;
            }

            public void Fire(ITransition transition)
            {
                this.machine.Fire(transition);
            }

            public void Fire<TArg0>(ITransition transition, TArg0 arg0)
            {
                // The trigger is wrapped as a one-parameter trigger on each call, so arg0 goes
                // along with the fire.
                this.machine.Fire(new StateMachine<IState, ITransition>.TriggerWithParameters<TArg0>(transition), arg0);
            }

            public Type GetMessageType(ITransition transition)
            {
                // This method and the message and condition checks below each look up the
                // generated member named after the SimioAgentState property for the transition,
                // then invoke it. The result is cast to the expected type.
                var typeResolver = this.codeProvider.GetAction(this.agentTypeBase, transition, nameof(SimioAgentState.MessageType));

                return (Type)typeResolver();
            }

            public object GetParticularMessage(ITransition transition, CommunicationMessage message)
            {
                var messageType = this.codeProvider.GetAction(this.agentTypeBase, transition, nameof(SimioAgentState.Message), message);

                return messageType(message);
            }

            public bool CheckExpression(ITransition transition, CommunicationMessage message)
            {
                var expression = this.codeProvider.GetAction(this.agentTypeBase, transition, nameof(SimioAgentState.MessageTrueExpression), message);

                return (bool)expression(message);
            }

            public bool CheckCondition(ITransition transition)
            {
                var condition = this.codeProvider.GetAction(this.agentTypeBase, transition, nameof(SimioAgentState.Condition));

                return (bool)condition();
            }

            public bool CheckBranchCondition(ITransition transition)
            {
                var condition = this.codeProvider.GetAction(this.agentTypeBase, transition, nameof(SimioAgentState.BranchCondition));

                return (bool)condition();
            }

            public bool CheckTimeoutOrRate(ITransition transition)
            {
                // A timed or rate transition is due once its scheduled time is at or before the
                // current simulation time.
                return transition.GetRuntime(this.agent).ScheduledTime <= AgentLibraryAddIn.Context.ExecutionContext.CurrentTime;
            }

            public void ExecuteOnStartup()
            {
                // Each lifecycle hook looks up the matching generated builder action on the
                // instance and runs it at once.
                var action = this.codeProvider.GetAction(this.agentTypeBase, nameof(SimioAgentBuilder.OnStartupAction));
                action();
            }

            public void ExecuteOnDestroy()
            {
                var action = this.codeProvider.GetAction(this.agentTypeBase, nameof(SimioAgentBuilder.OnDestroyAction));
                action();
            }

            public void ExecuteOnBeforeStep()
            {
                var action = this.codeProvider.GetAction(this.agentTypeBase, nameof(SimioAgentBuilder.OnBeforeStepAction));
                action();
            }

            public void ExecuteOnStep()
            {
                var action = this.codeProvider.GetAction(this.agentTypeBase, nameof(SimioAgentBuilder.OnStepAction));
                action();
            }

            public void ExecuteOnArrival()
            {
                var action = this.codeProvider.GetAction(this.agentTypeBase, nameof(SimioAgentBuilder.OnArrivalAction));
                action();
            }
        }
    }
}
