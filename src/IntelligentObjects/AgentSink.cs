using System;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// The facility object agents leave the system through; its property "LeaveRate" weighs
    /// leaving against the places.
    /// </summary>
    public class AgentSink
    {
        public AgentSink(IExecutionContext executionContext, IIntelligentObject intelligentObject, GlobalDataBase data)
        {
            IntelligentObject = intelligentObject;
        }

        public IIntelligentObject IntelligentObject { get; }

        public double GetLeaveRate(DateTime time) => IntelligentObject.Properties.ReadDouble("LeaveRate", 0);
    }
}
