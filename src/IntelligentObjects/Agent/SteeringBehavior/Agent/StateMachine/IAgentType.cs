/*
 * Describes an agent type for the state machine. Beyond the public identity, it adds a name, a
 * state chart loaded as a string, the underlying intelligent object, and action strings run on
 * startup, destroy, arrival, before each step and on each step. Companion interfaces describe
 * functions, with their arguments, return type and body, and code-provider settings.
 */
using System.Collections.Generic;
using TeltaLix;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using System;
using SimioAPI;
using TeltaLix.IntelligentObjects;
using Easy.MessageHub;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public interface IAgentType : API.IAgentType
    {
        /// <summary>
        /// Hides the inherited API Id; one public Id property on an implementing class satisfies
        /// both interfaces.
        /// </summary>
        Guid Id { get; }
        string Name { get; }

        string LoadStateChart();

        IIntelligentObject Agent { get; }

        string OnStartupAction { get; }

        string OnDestroyAction { get; }

        string OnArrivalAction { get; }

        string OnBeforeStepAction { get; }

        string OnStepAction { get; }
    }

    public interface IArgument
    {
        string Name { get; }
        string Type { get; }
    }

    public interface IFunction
    {
        string Id { get; }
        string Name { get; }
        string Body { get; }
        string ReturnType { get; }
        IEnumerable<IArgument> Arguments { get; }
        bool Ignore { get; }
    }

    public interface ICodeProviderConfig
    {
        bool DebugBuild { get; }
        string ReferencedAssemblies { get; }
        string Usings { get; }
    }
}
