/*
 * Polls every registered perception and merges their values into one set, which the Preprocessor
 * turns into PerceptionData. A communication perception is the only one registered here, so each
 * Execute yields at most one message.
 */
using System.Collections.Generic;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Perceptions;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent
{
    public class SimioPerception
    {
        private readonly AgentBase agent;
        private readonly Preprocessor preprocessor;

        private readonly List<IPerception> perceptions = new List<IPerception>();

        public SimioPerception(AgentBase agent)
        {
            this.agent = agent;
            preprocessor = new Preprocessor(agent);
            perceptions.Add(new CommunicationPerception(agent));
        }

        public PerceptionData Execute()
        {
            var perceptionValueSet = new HashSet<IConcretePerceptionValue>();
            foreach (var perception in perceptions)
            {
                var result = perception.Perceive();
                foreach (var perceptionValue in result)
                {
                    // Values are merged into a HashSet. The communication values do not override
                    // equality, so no message is dropped as a duplicate.
                    perceptionValueSet.Add(perceptionValue);
                }
            }

            return preprocessor.Run(perceptionValueSet);
        }
    }
}
