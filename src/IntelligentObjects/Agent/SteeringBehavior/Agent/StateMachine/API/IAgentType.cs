/*
 * Public view of an agent type: its Guid identity and type name.
 */
using System;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public interface IAgentType
    {
        Guid Id { get; }
        string TypeName { get; }
    } 
}
