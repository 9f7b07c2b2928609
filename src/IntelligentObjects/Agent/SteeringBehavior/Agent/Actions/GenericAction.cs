/*
 * Wraps a delegate as an agent action, so Execute just passes the steering and the agent to it. A
 * null delegate is accepted here and fails only when Execute runs.
 */
using System;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public class GenericAction : SimioAgentAction
    {
        private readonly Action<ISteering, AgentBase> action;

        public GenericAction(Action<ISteering, AgentBase> action)
        {
            this.action = action;
        }

        public override void Execute(ISteering steering, AgentBase agent)
        {
            action.Invoke(steering, agent);
        }
    }
}
