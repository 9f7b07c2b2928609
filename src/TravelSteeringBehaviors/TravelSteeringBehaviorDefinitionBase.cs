/*
 * Non-generic base for steering definitions. It offers a check that the add-in is running and
 * declares the Update Time Interval property that its behaviours expose.
 */
using System;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.TravelSteeringBehaviors
{
    public abstract class TravelSteeringBehaviorDefinitionBase
    {
        public abstract ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext);

        /// <summary>
        /// Creation is refused until the add-in has run, because initialisation reads walls and
        /// objects through AgentLibraryAddIn.Context.
        /// </summary>
        protected bool IsReady(ITravelSteeringBehaviorCreationContext context)
        {

            if (!AgentLibraryAddIn.Executing)
            {
                context.ExecutionInformation.ReportError("You have to execute the 'Simio AgentLibrary'-AddIn first.");
                return false;
            }

            // Registers the creation context with an empty callback, so definitions built on this
            // base ignore configuration changes.
            AgentLibraryAddIn.Context.SetExecutionContext(context, configuration => { });
            return true;
        }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Guid UniqueID { get; }

        public virtual void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // The default expression 0.5 is read in seconds because of the unit set below, giving
            // a direction update every half second.
            var propertyDefinition = propertyDefinitions.AddExpressionProperty("UpdateTimeInterval", "0.5") as IExpressionPropertyDefinition;
            // The as cast yields null when the returned definition is not an expression
            // definition; the property then keeps its defaults.
            if (propertyDefinition != null)
            {
                propertyDefinition.UnitType = SimioUnitType.Time;
                propertyDefinition.DefaultUnit.Time = TimeUnit.Seconds;
                propertyDefinition.Description = "How often does the direction change.";
                propertyDefinition.Required = true;
                propertyDefinition.DisplayName = "Update Time Interval";
                propertyDefinition.Visible = this.TimeIntervalPropertyVisible;
            }
        }

        protected virtual bool TimeIntervalPropertyVisible
        {
            get { return true; }
        }
    }
}
