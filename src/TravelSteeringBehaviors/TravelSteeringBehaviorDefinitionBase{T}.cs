/*
 * Generic base for steering definitions with a typed configuration. Initialize confirms that the
 * add-in is running and subscribes ConfigurationChanged, and Setup then fills the run's shared
 * data. CurrentConfiguration and GlobalData keep the latest state for subclasses.
 */
using System;
using TeltaLix.Extensions;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.TravelSteeringBehaviors
{
    public abstract class TravelSteeringBehaviorDefinitionBase<T> where T: ISteeringBehaviorConfiguration
    {
        public abstract ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext);

        public abstract string Name { get; }
        
        public abstract string Description { get; }
        
        public abstract Guid UniqueID { get; }
        
        protected bool Initialize(ITravelSteeringBehaviorCreationContext context)
        {
            if (!AgentLibraryAddIn.Executing)
            {
                context.ExecutionInformation.ReportError("You have to execute the 'Simio AgentLibrary'-AddIn first.");
                return false;
            }
            
            // The callback casts each incoming configuration to T, so a configuration of another
            // type throws InvalidCastException here.
            AgentLibraryAddIn.Context.SetExecutionContext(context, configuration => ConfigurationChanged((T)configuration));
            return true;
        }

        protected virtual GlobalDataBase Setup(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext)
        {
            // Precondition: a subclass has already stored a GlobalDataBase in the context, as
            // AgentDefinition does. Otherwise the cast throws, or a null leads to
            // NullReferenceException on the next line.
            GlobalData = (GlobalDataBase) executionContext.GlobalData;

            // Each field is filled only while it is null. The first behaviour created in a run
            // loads the properties, gateways, fires, segments and random source, and later
            // behaviours reuse them.
            if (GlobalData.SteeringBehaviorProperties == null)
            {
                GlobalData.SteeringBehaviorProperties = properties;
            }

            if (GlobalData.ComplexGateways == null)
            {
                GlobalData.ComplexGateways = IntelligentObjects.ComplexGatewayList.Read(executionContext, GlobalData);
            }

            if (GlobalData.Fires == null)
            {
                GlobalData.Fires = IntelligentObjects.FireList.Read(executionContext, GlobalData);
            }

            if (GlobalData.Segments == null)
            {
                GlobalData.Segments = AgentLibraryAddIn.Context.DesignContext.ReadAllSegments();
            }

            if (GlobalData.Random == null)
            {
                GlobalData.Random = executionContext.Random;
            }

            return GlobalData;
        }

        protected T CurrentConfiguration { get; private set; }

        protected virtual void ConfigurationChanged(T configuration)
        {
            CurrentConfiguration = configuration;
        }

        public virtual void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            if (propertyDefinitions.AddExpressionProperty("UpdateTimeInterval", "0.5") is IExpressionPropertyDefinition propertyDefinition)
            {
                propertyDefinition.UnitType = SimioUnitType.Time;
                ((ITimeUnit) propertyDefinition.GetDefaultUnit(propertyDefinitions)).Time = TimeUnit.Seconds;
                propertyDefinition.Description = "How often does the direction change.";
                propertyDefinition.Required = true;
                propertyDefinition.DisplayName = "Update Time Interval";
                propertyDefinition.Visible = TimeIntervalPropertyVisible;
            }
        }

        /// <summary>
        /// Subclasses override this to hide the interval property; AgentDefinition keeps it
        /// visible.
        /// </summary>
        protected virtual bool TimeIntervalPropertyVisible => true;

        protected GlobalDataBase GlobalData { get; set; }
    }
}
