/*
 * Takes at most one message per Perceive call from the agent's message queue via
 * TryGetNextMessage. It wraps the message as a perception value, so the agent reads messages one
 * per step. An empty queue gives an empty set.
 */
using System.Collections.Generic;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Perceptions
{
    public class CommunicationPerception : IConcretePerception<ICommunicationPerceptionValue>
    {
        private readonly AgentBase agent;

        public CommunicationPerception(AgentBase agent)
        {
            this.agent = agent;
        }
        
        public HashSet<IConcretePerceptionValue> Perceive()
        {
            var result = new HashSet<IConcretePerceptionValue>();
            if (agent.TryGetNextMessage(out var message))
            {
                result.Add(new CommunicationPerceptionValue { Message = message });
            }
            return result;
        }

        private class CommunicationPerceptionValue : ICommunicationPerceptionValue
        {
            /// <summary>
            /// The message is stored as Value and cast back by the Message getter. The class
            /// overrides no equality, so a set of these holds each instance separately.
            /// </summary>
            public object Value { get; private set; }

            public CommunicationMessage Message
            {
                get => (CommunicationMessage)Value;
                set => Value = value;
            }
        }
    }
}
