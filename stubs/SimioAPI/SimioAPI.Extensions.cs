// Stand-in for the host's API (namespace SimioAPI.Extensions): add-in, steering behaviour and step interfaces.
using System;
using System.Drawing;

namespace SimioAPI.Extensions
{
    public interface IDesignContext
    {
        IModel ActiveModel { get; }
        IProject ActiveProject { get; }
        /// <summary>Graphics of the active model; the add-in reads it by reflection.</summary>
        object ActiveModelGraphics { get; }

        void ExecuteUICommand(string command, object commandValue);
    }

    public interface IDesignAddIn
    {
        string Name { get; }
        string Description { get; }
        Image Icon { get; }

        void Execute(IDesignContext context);
    }

    public interface IDesignAddInGuiDetails
    {
        string CategoryName { get; }
        string TabName { get; }
        string GroupName { get; }
    }

    public interface IPropertyDefinition
    {
        string Description { get; set; }
        bool Required { get; set; }
        string DisplayName { get; set; }
        bool Visible { get; set; }
    }

    public interface IExpressionPropertyDefinition : IPropertyDefinition
    {
        SimioUnitType UnitType { get; set; }
        IUnit DefaultUnit { get; }

        IUnit GetDefaultUnit(IPropertyDefinitions definitions);
    }

    public interface IPropertyDefinitions
    {
        IPropertyDefinition AddExpressionProperty(string name, string defaultValue);
    }

    public interface IModelGlobalData
    {
        object GetData(string key);
        void SetData(string key, object value);
    }

    public class TravelSteeringMovement
    {
        public FacilityDirection Direction { get; set; }
        public double Velocity { get; set; }
        public bool OrientInTheSameDirection { get; set; }
        public double Acceleration { get; set; }
        public double AccelerationDuration { get; set; }
        public FacilityDirection AccelerationDirection { get; set; }
    }

    public interface ITravelSteeringBehaviorCreationContext : IExecutionContext
    {
        IEntityRuntimeData EntityData { get; }
        IModelGlobalData ModelGlobalData { get; }
        /// <summary>Data kept for the run by the behaviour definition that creates the behaviours.</summary>
        object GlobalData { get; set; }
        IRandom Random { get; }
    }

    public interface ITravelSteeringBehaviorContext : IExecutionContext
    {
        IEntityRuntimeData EntityData { get; }

        void SetPreferredMovement(TravelSteeringMovement movement);
        void MovementFinished();
    }

    public interface ITravelSteeringBehavior
    {
        void Steer(ITravelSteeringBehaviorContext context);
        void OnTravelCancelling(IExecutionContext context);
        void OnTravelSuspended();
        void OnTravelResumed();
    }

    public interface ITravelSteeringBehaviorDefinition
    {
        string Name { get; }
        string Description { get; }
        Guid UniqueID { get; }

        void DefineSchema(IPropertyDefinitions propertyDefinitions);
        ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext executionContext);
    }

    public interface IStepExecutionContext : IExecutionContext
    {
        IElementData AssociatedObject { get; }
    }

    public interface IStep
    {
        ExitType Execute(IStepExecutionContext context);
    }

    public interface IStepDefinition
    {
        string Name { get; }
        string Description { get; }
        Image Icon { get; }
        Guid UniqueID { get; }
        int NumberOfExits { get; }

        void DefineSchema(IPropertyDefinitions schema);
        IStep CreateStep(IPropertyReaders properties);
    }
}
