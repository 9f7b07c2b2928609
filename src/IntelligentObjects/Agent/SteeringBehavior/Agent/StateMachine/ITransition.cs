/*
 * Describes a transition between a source and a destination state, together with its runtime for
 * each agent. The definition holds its trigger settings as strings: timeout and rate with their
 * units, a condition, a message type and a match expression, a guard and a branch condition. It
 * also holds flags for internal and branch transitions. CreateRuntime and GetRuntime tie a runtime
 * to an agent. The runtime stores the action to run, which may take a CommunicationMessage, along
 * with its arguments, a scheduled time set by Schedule from a code provider and an agent type, and
 * a switch that disables the guard.
 */
using System;
using System.Collections.Generic;
using TeltaLix.UI.Shapes;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public interface ITransition
    {
        Guid Id { get; }
        string Name { get; }
        bool Ignore { get; }
        IState DestinationState { get; }
        IState SourceState { get; }
        bool CanInternalTransition { get; }
        bool InternalTransition { get; }
        TransitionType TransitionType { get; }
        string Timeout { get; }
        TimeoutUnit TimeoutUnit { get; }
        string Rate { get; }
        RateUnit RateUnit { get; }
        string Action { get; }
        string Condition { get; }
        string MessageType { get; }
        string Message { get; }
        string MessageTrueExpression { get; }
        MessageFireTransition MessageFireTransition { get; }
        bool HasGuard { get; }
        string Guard { get; }
        bool IsFromBranch { get; }
        bool IsBranchCondition { get; }
        string BranchCondition { get; }
        ITransitionRuntime CreateRuntime(AgentBase agent);
        ITransitionRuntime GetRuntime(AgentBase agent);
    }

    public interface ITransitionRuntime
    {
        void SetAction(Action action);
        void SetAction(Action<CommunicationMessage> actionCommunicationMessage);
        void ExecuteAction();
        void Schedule(CodeProvider codeProvider, AgentTypeBase agentTypeBase);
        List<object> TransitionArguments { get; }
        DateTime ScheduledTime { get; }
        bool GuardDisabled { get; set; }
    }
}
