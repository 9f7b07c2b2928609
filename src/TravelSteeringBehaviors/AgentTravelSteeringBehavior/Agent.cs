/*
 * Plugs the agent steering type into the shared steering base, which finds or builds the agent
 * that steers.
 */
using System;
using SimioAPI.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent;

namespace TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior
{
    public class Agent : TravelSteeringBehaviorBase, ITravelSteeringBehavior
    {
        public override Type TravelSteeringType => typeof(AgentImpl);
    }
}
