/*
 * Models state-chart states. Each state has an id, a name, an entry point, outgoing transitions,
 * an optional superstate and an Ignore flag. Action states add an action string, and entry/exit
 * states add entry and exit actions. Composite states nest substates and name an initial one.
 * History states are action states that record the most recently visited substate, shallow or
 * deep, as settable properties. Entry points link a named action to a state.
 */
using Easy.MessageHub;
using System;
using System.Collections.Generic;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public interface IActionState : IState
    {
        string Action { get; }
    }

    public interface IHistoryState : IActionState, IState
    {
        bool IsDeep { get; }
        IState MostRecentlyVisitedState { get; set; }
        IState MostRecentlyDeepVisitedState { get; set; }
    }

    public interface ICompositeState : IEntryExitState, IState
    {
        IEnumerable<IState> SubStates { get; }
        IState InitialState { get; }
    }

    public interface IEntryExitState : IState
    {
        string EntryAction { get; }
        string ExitAction { get; }
    }

    public interface IState
    {
        Guid Id { get; }
        string Name { get; }
        bool IsEntryPointState { get; }
        bool IsInitialState { get; }
        IEntryPoint EntryPoint { get; }
        IEnumerable<ITransition> Transitions { get; }
        ICompositeState SuperState { get; }
        bool Ignore { get; }
    }

    public interface IEntryPoint
    {
        Guid Id { get; }
        string Name { get; }
        IState State { get; }
        string Action { get; }
        bool IsInitialStatePointer { get; }
    }
}
