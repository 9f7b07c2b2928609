// Stand-in for the host's API (namespace SimioAPI): the interfaces and small value types that the add-in calls.
// The host hands the objects in; the stand-in host in stubs/Host implements them.
using System;
using System.Collections.Generic;

namespace SimioAPI
{
    public struct FacilityLocation
    {
        public FacilityLocation(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct FacilityDirection
    {
        public FacilityDirection(double dx, double dy, double dz)
        {
            dX = dx;
            dY = dy;
            dZ = dz;
        }

        public double dX { get; set; }
        public double dY { get; set; }
        public double dZ { get; set; }

        public static FacilityDirection operator *(FacilityDirection d, double f) => new FacilityDirection(d.dX * f, d.dY * f, d.dZ * f);
        public static FacilityDirection operator /(FacilityDirection d, double f) => new FacilityDirection(d.dX / f, d.dY / f, d.dZ / f);
    }

    public struct FacilitySize
    {
        public FacilitySize(double length, double width, double height)
        {
            Length = length;
            Width = width;
            Height = height;
        }

        /// <summary>Extent along X.</summary>
        public double Length { get; set; }
        /// <summary>Extent along Z.</summary>
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public enum ExitType
    {
        FirstExit,
        AlternateExit
    }

    public interface IProperty
    {
        string Name { get; }
        string Value { get; set; }
    }

    public interface IProperties : IEnumerable<IProperty>
    {
    }

    public interface IIntelligentObject
    {
        string ObjectName { get; }
        string TypeName { get; }
        FacilityLocation Location { get; }
        FacilitySize Size { get; }
        IProperties Properties { get; }
    }

    public interface IIntelligentObjects : IEnumerable<IIntelligentObject>
    {
    }

    public interface IFacility
    {
        IIntelligentObjects IntelligentObjects { get; }
    }

    public interface IModel
    {
        string Name { get; }
        IProperties Properties { get; }
        IFacility Facility { get; }
    }

    public interface IModels : IEnumerable<IModel>
    {
    }

    public interface IProject
    {
    }

    public interface IElementData
    {
        string HierarchicalDisplayName { get; }
    }

    public interface IState
    {
        string Name { get; }
    }

    public interface IRealState : IState
    {
        double Value { get; set; }
    }

    public interface IStringState : IState
    {
        string Value { get; set; }
    }

    public interface IDateTimeState : IState
    {
        DateTime Value { get; set; }
    }

    public interface IStates : IEnumerable<IState>
    {
        IState this[string name] { get; }
    }

    public interface IEvent
    {
        void Fire();
    }

    public interface IEvents
    {
        IEvent this[string name] { get; }
    }

    public interface IIntelligentObjectRuntimeData : IElementData
    {
        FacilityLocation Location { get; }
        IIntelligentObjectRuntimeData CurrentFacility { get; }
        IPropertyReaders Properties { get; }
        IStates States { get; }
        IEvents Events { get; }
    }

    public interface IEntityRuntimeData : IIntelligentObjectRuntimeData
    {
        FacilityDirection UnitDirection { get; }
        double Velocity { get; }
        double DesiredVelocity { get; }
    }

    public interface IPropertyReader
    {
        double GetDoubleValue(IExecutionContext context);
    }

    public interface IExpressionPropertyReader : IPropertyReader
    {
    }

    public interface IIntelligentObjectReferencePropertyReader : IPropertyReader
    {
        IIntelligentObjectRuntimeData GetIntelligentObjectReference(IExecutionContext context);
    }

    public interface IPropertyReaders
    {
        IPropertyReader GetProperty(string name);
    }

    public interface IRandom
    {
        double GetUniform(double min, double max);
    }

    public interface ICalendar
    {
        /// <summary>Current simulation time in hours since the run started.</summary>
        double TimeNow { get; }

        void ScheduleEvent(double time, object data, Action<object> action);
    }

    public interface IExecutionInformation
    {
        DateTime RunStartTime { get; }

        void ReportError(string message);
    }

    public interface IExecutionContext
    {
        ICalendar Calendar { get; }
        IExecutionInformation ExecutionInformation { get; }
    }

    public enum SimioUnitType
    {
        None,
        Time,
        Length,
        VelocityAcceleration
    }

    public enum TimeUnit
    {
        Hours,
        Minutes,
        Seconds
    }

    public enum LengthUnit
    {
        Meters
    }

    public interface ITimeUnit
    {
        TimeUnit Time { get; set; }
    }

    public interface ILengthUnit
    {
        LengthUnit Length { get; set; }
    }

    public interface IUnit : ITimeUnit, ILengthUnit
    {
    }
}
