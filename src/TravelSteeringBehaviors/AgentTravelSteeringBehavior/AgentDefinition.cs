/*
 * Builds agent steering behaviours for a run. It checks that the add-in is running, requires a
 * configuration, then creates or reuses one AgentGlobalData per run before returning an Agent.
 * Configuration changes reported through the registered callback go into that shared data as well
 * as into CurrentConfiguration.
 */
using System;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior
{
    public class AgentDefinition : TravelSteeringBehaviorDefinitionBase<AgentConfiguration>, ITravelSteeringBehaviorDefinition
    {
        public override string Name => "Agent";

        public override string Description => "Agent";

        public override Guid UniqueID => new Guid("{D6F0451D-0675-44EA-9D8E-671B6A0A04BF}");

        public override void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            base.DefineSchema(propertyDefinitions);
        }

        protected override bool TimeIntervalPropertyVisible => true;

        public override ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {
            if (!Initialize(executionContext))
                return null;

            // CurrentConfiguration is only set by ConfigurationChanged, so null means no
            // configuration has reached this definition yet, and nothing is created.
            if (CurrentConfiguration == null)
            {
                executionContext.ExecutionInformation.ReportError("You have to apply a configuration for AgentSteeringBehavior first. For this, start the Simulation in the Agent Management Form.");
                return null;
            }

            AgentGlobalData = (AgentGlobalData)Setup(properties, executionContext);

            return new Agent();
        }

        protected override GlobalDataBase Setup(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {
            // Only the first call in a run creates the shared data. It must be stored in the
            // context before base.Setup, because base.Setup reads and casts
            // executionContext.GlobalData.
            if (!(executionContext.GlobalData is AgentGlobalData globalData))
            {
                globalData = new AgentGlobalData();
                globalData.Initialize(CurrentConfiguration);

                executionContext.GlobalData = globalData;
                globalData = (AgentGlobalData)base.Setup(properties, executionContext);
            }

            return globalData;
        }

        private AgentGlobalData AgentGlobalData { get => (AgentGlobalData)GlobalData; set => GlobalData = value;}

        protected override void ConfigurationChanged(AgentConfiguration configuration)
        {
            // The null-conditional is needed because the callback can arrive before Setup has
            // stored any shared data.
            AgentGlobalData?.Initialize(configuration);
            base.ConfigurationChanged(configuration);
        }
    }
}
