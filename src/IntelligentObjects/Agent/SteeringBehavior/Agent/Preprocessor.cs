/*
 * Turns the raw perception values into PerceptionData. It keeps only communication values, adding
 * each one's message, and drops every other kind of value.
 */
using System.Collections.Generic;
using System.Linq;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Perceptions;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent
{
    public class Preprocessor
    {
        private readonly AgentBase agent;

        public Preprocessor(AgentBase agent)
        {
            this.agent = agent;
        }

        public PerceptionData Run(HashSet<IConcretePerceptionValue> perceptionValues)
        {
            var result = new PerceptionData();

            foreach (var messagePerception in perceptionValues.OfType<ICommunicationPerceptionValue>())
            {
                result.Add(messagePerception.Message);
            }

            return result;
        }
    }
}
