using System;
using Newtonsoft.Json;
using SimioAPI;
using TeltaLix.Extensions;
using StateMachine = TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// An agent object of the model: its chart is the property "StateChart", its id, Ignore flag
    /// and hook scripts the JSON of the property "AgentTypeStateChartProperties".
    /// </summary>
    public class AgentType : SimioAgentBuilder, StateMachine.IAgentType, StateMachine.API.IAgentType
    {
        public const string StateChartProperty = "StateChart";
        public const string PropertiesProperty = "AgentTypeStateChartProperties";

        public AgentType(IIntelligentObject agent)
        {
            Agent = agent;
        }

        public Guid Id { get; set; }

        public bool Ignore { get; set; }

        [JsonIgnore]
        public IIntelligentObject Agent { get; }

        public string Name => Agent.ObjectName;

        public string TypeName => Name;

        /// <summary>
        /// Reads the stored properties into this object and returns it.
        /// </summary>
        public AgentType Load()
        {
            var json = Agent.Properties.ReadProperty(PropertiesProperty);
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonConvert.PopulateObject(json, this);
            }

            return this;
        }

        public string LoadStateChart() => Agent.Properties.ReadProperty(StateChartProperty);

        public override string ToString() => Name;
    }
}
