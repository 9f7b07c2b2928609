/*
 * A travel steering behavior that passes its properties and Pong shared data to the base class and
 * names PongImpl as the steering type.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;
using SimioAPI;
using SimioAPI.Extensions;
using System;

namespace TeltaLix.TravelSteeringBehaviors.PongTravelSteeringBehavior
{
    public class Pong : TravelSteeringBehaviorBase, ITravelSteeringBehavior
    {
        public Pong(IPropertyReaders properties, PongGlobalData globalData)
            : base(properties, globalData)
        {
        }
        public override Type TravelSteeringType
        {
            get { return typeof(PongImpl); }
        }
    }
}
