/*
 * Sums a push away from each fire that began before the current simulation time and is still
 * spreading, reading the fire list, refreshed from the shared global data, on every call. Fires
 * farther than one unit from the agent's edge add nothing, so the result is the zero vector when
 * no fire is close.
 */
using System;
using System.Linq;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;
using TeltaLix.Types.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.Perception
{
    public class FirePerception : PerceptionBase
    {
        private readonly GlobalDataBase globalData;

        public FirePerception(GlobalDataBase globalData)
        {
            this.globalData = globalData;
        }

        public override Vector2 PerceiveForce(IExecutionContext context, Vector2 currentLocation,
            Vector2 target, double radiusAgent, int steepness = 1)
        {
            var now = context.CurrentTime();
            var forceAll = new Vector2(0, 0);

            // Reach of a fire: only fires whose distance minus the agent radius is at most this
            // value push the agent.
            var d_dis = 1;
            foreach (var currentFire in globalData.Fires.Refresh()
                         .Where(x => x.Occurring < now && x.Spreading > 0))
            {
                var d = currentFire.Distance(currentLocation);
                Vector2 force;
                if (d - radiusAgent <= d_dis)
                {
                    var segDir = currentLocation - currentFire.Location.ToVector2();
                    // Points from the fire to the agent, scaled by the remaining gap; e.g. d =
                    // 0.5, r = 0.1, steepness 1 gives 0.6 / 0.9 ≈ 0.67. Math.Max keeps the divisor
                    // at least 1 - r even when the agent is very close.
                    force = segDir * (Math.Abs(d_dis + radiusAgent - d) / Math.Pow(Math.Max(d, 1) - radiusAgent, steepness));
                }
                else
                {
                    force = new Vector2(0, 0);
                }

                forceAll += force;
            }

            return forceAll;
        }
    }
}
