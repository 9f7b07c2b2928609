/*
 * Drives one agent from its model state machine in a sense, decide, act cycle. The constructor
 * builds the runtime state machine, a perception and an actor, then runs the startup hooks. On
 * each Steer call, the before-step hooks run first. If BeginSteer finds a time interval, DoSteer
 * reads the agent's messages, picks a permitted transition and fires it. The actor then executes
 * the agent's current action, which normally sets the movement and schedules the next Steer.
 */
using System.Collections.Generic;
using System.Linq;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior;
using TeltaLix.UI.Shapes;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent
{
    public class AgentImpl : SteeringBehaviorBase
    {
        /// <summary>
        /// May be null, and every use goes through a null check. When it is null, the agent is only
        /// held still each step.
        /// </summary>
        private readonly AgentStateMachine.Runtime stateMachine;
        private readonly SimioPerception perception;
        private readonly SimioActor actor;

        public AgentImpl(AgentBase agent) : base(agent)
        {
            stateMachine = GlobalData.As<AgentGlobalData>().ModelStateMachine.Run(agent);
            perception = new SimioPerception(agent);
            actor = new SimioActor(agent);
            stateMachine?.ExecuteOnStartup();
        }

        public override void Steer(ITravelSteeringBehaviorContext context)
        {
            // The before-step hooks run even when BeginSteer fails. The step hooks run only after
            // a full DoSteer.
            stateMachine?.ExecuteOnBeforeStep();
            // BeginSteer returns false when no positive time interval is available. In that case
            // nothing is scheduled, so this agent gets no further Steer calls from here.
            if (BeginSteer(context))
            {
                DoSteer(context);
                stateMachine?.ExecuteOnStep();
            }
        }

        private void DoSteer(ITravelSteeringBehaviorContext context)
        {
            // Arrival hooks run before a transition is chosen, so state they change is seen by
            // this step's checks.
            if (Agent.CheckArrived())
            {
                stateMachine?.ExecuteOnArrival();
            }

            // No state machine
            if (stateMachine == null)
            {
                // Sets zero velocity and schedules the next Steer, so the agent keeps being polled
                // without moving.
                DoNotMove();
                return;
            }

            // Sense
            var perceptionData = perception.Execute();

            // Compare
            var transitions = stateMachine.GetPermittedTransitions();

            // choose transition
            ITransition transition;
            // A branch state is left through its branch conditions alone. Any other state is left
            // on messages, timeouts, rates, arrival or conditions.
            if (stateMachine.CurrentState is IBranchState)
            {
                // Branch State
                transition = ComputeBranchTransition(transitions);
            }
            else
            {
                // Activity State
                transition = ComputeTransition(perceptionData, transitions);
            }

            // fire
            if (transition != null)
            {
                try
                {
                    // The guard is switched off only for the Fire call, because the transition was
                    // already chosen by the checks above. The finally block turns it back on even
                    // if Fire throws.
                    transition.GetRuntime(Agent).GuardDisabled = true;
                    stateMachine.Fire(transition);
                }
                finally
                {
                    transition.GetRuntime(Agent).GuardDisabled = false;
                }
            }


            // Termination State -> Idle
            if (Agent.CurrentAction.IsEmpty && stateMachine.CurrentState is IFinalState)
            {
                // An agent with no action in a final state gets FinishMovingAction, which ends its
                // movement when the actor runs it below.
                Agent.CurrentAction = new FinishMovingAction();
            }

            // The actor runs on every completed step, whether or not a transition fired.
            actor.Execute(this);
        }

        /// <summary>
        /// Returns the first branch-condition transition whose condition holds, in enumeration
        /// order. Failing that, it returns the first transition without a branch condition, which
        /// acts as the default. It returns null when neither exists.
        /// </summary>
        private ITransition ComputeBranchTransition(IEnumerable<ITransition> transitions)
        {
            var branchTransitions = new List<ITransition>(transitions);

            foreach (var transition in branchTransitions.Where(x => x.IsBranchCondition))
            {
                if (stateMachine.CheckBranchCondition(transition))
                {
                    return transition;
                }
            }
            return branchTransitions.FirstOrDefault(x => !x.IsBranchCondition);
        }

        /// <summary>
        /// Transitions are tried in order and the first one that triggers is returned. A message
        /// that triggers a transition is stored in that transition's TransitionArguments, so the
        /// state machine can read it.
        /// </summary>
        private ITransition ComputeTransition(PerceptionData perceptionData, IEnumerable<ITransition> transitions)
        {
            foreach (var transition in transitions)
            {
                switch (transition.TransitionType)
                {
                    case TransitionType.Message:
                        // Only messages whose Content has exactly this runtime type are considered
                        // (see PerceptionData.GetMessages).
                        var messageType = stateMachine.GetMessageType(transition);
                        object particularMessage = null;

                        foreach (var communicationMessage in perceptionData.GetMessages(messageType))
                        {
                            if (transition.MessageFireTransition == MessageFireTransition.OnParticularMessage)
                            {
                                // The expected message value is computed once, from the first
                                // candidate message, and then compared with each message's Content
                                // using Equals.
                                if (particularMessage == null)
                                {
                                    particularMessage = stateMachine.GetParticularMessage(transition, communicationMessage);
                                }

                                if (Equals(communicationMessage.Content, particularMessage))
                                {
                                    transition.GetRuntime(Agent).TransitionArguments.Add(communicationMessage);
                                    return transition;
                                }
                            }
                            else if (transition.MessageFireTransition == MessageFireTransition.TrueExpression)
                            {
                                if (stateMachine.CheckExpression(transition, communicationMessage))
                                {
                                    transition.GetRuntime(Agent).TransitionArguments.Add(communicationMessage);
                                    return transition;
                                }
                            }
                            else
                            {
                                // Any other fire mode triggers on the first message of the right
                                // type.
                                transition.GetRuntime(Agent).TransitionArguments.Add(communicationMessage);
                                return transition;
                            }
                        }
                        break;
                    case TransitionType.Timeout:
                        if (stateMachine.CheckTimeoutOrRate(transition))
                        {
                            return transition;
                        }
                        break;
                    case TransitionType.Rate:
                        if (stateMachine.CheckTimeoutOrRate(transition))
                        {
                            return transition;
                        }
                        break;
                    case TransitionType.AgentArrival:
                        if (Agent.CheckArrived())
                        {
                            // An arrival transition also clears the agent's current action before
                            // firing.
                            Agent.CurrentAction = null;
                            return transition;
                        }
                        break;
                    case TransitionType.Condition:
                        if (stateMachine.CheckCondition(transition))
                        {
                            return transition;
                        }
                        break;
                    default:
                        // A transition type not handled above throws rather than being skipped.
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            // No transition fires this step, and the state stays unchanged.
            return null;
        }
    }
}
