/*
 * A travel steering behavior that passes its properties and path-finding shared data to the base
 * class and names PathFindingImpl as the steering type. Its shared data, including places and the
 * search grid, is built by SeekPlaceDefinition.
 */
using TeltaLix.Algorithms.AStar;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects;
using TeltaLix.IntelligentObjects.Agent;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;
using SimioAPI;
using SimioAPI.Extensions;
using System;

namespace TeltaLix.TravelSteeringBehaviors.SeekPlaceTravelSteeringBehavior
{
    public class PathFinding : TravelSteeringBehaviorBase, ITravelSteeringBehavior
    {
        public override Type TravelSteeringType
        {
            get { return typeof(PathFindingImpl); }
        }

        public PathFinding(IPropertyReaders properties, PathFindingGlobalData globalData)
            : base(properties, globalData)
        {
        }
    }
}
