using System;
using System.Collections.Generic;
using System.Linq;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.Perception
{
    public class WallPerception : PerceptionBase
    {
        private readonly GlobalDataBase globalData;

        public WallPerception(GlobalDataBase globalData)
        {
            this.globalData = globalData;
        }

        public override Vector2 PerceiveForce(IExecutionContext context, Vector2 currentLocation,
            Vector2 target, double radiusAgent, int steepness = 1)
        {
            // Only walls closer than this to the agent's edge get a force; the rest add zero.
            var d_low = 0.1; // crossing segment

            // compute distances between agent and this of segmets
            var segmentDistByVector = new List<Tuple<LineSegment, Vector2>>();

            foreach (var segment in globalData.Segments)
            {
                var d = currentLocation.Distance(segment);
                Vector2 force;
                if (d < d_low + radiusAgent)
                {
                    // compute tag-vector on a segment s.t. distance to target is minimal
                    // derration of distance equation after vector and setting to 0
                    // instead of following the wall on both sides start end or

                    var A = segment.Start.ToVector2();
                    var B = segment.End.ToVector2();
                    // equ and equ2 are the sides of the wall line on which the target and the
                    // agent lie; the same sign means the target is not across that wall.
                    double equ = (B.X - A.X) * (target.Y - A.Y) - (B.Y - A.Y) * (target.X - A.X);
                    var equ2 = (B.X - A.X) * (currentLocation.Y - A.Y) - (B.Y - A.Y) * (currentLocation.X - A.X);
                    var prevents_collision = equ >= 0 && equ2 >= 0 || equ < 0 && equ2 < 0;
                    // Projects the target onto the wall line; the result is the offset from the
                    // target to its nearest point on the wall.
                    var param = ((B.Y - A.Y) * (target.X - A.X) - (B.X - A.X) * (target.Y - A.Y)) /
                                (Math.Pow(B.Y - A.Y, 2) + Math.Pow(B.X - A.X, 2));
                    var tagVector = new Vector2((target.X - param * (B.Y - A.Y)),
                        (target.Y + param * (B.X - A.X)));
                    tagVector = target - tagVector;
                    // Normal to the wall in the X/Z plane; when the target is on the agent's side
                    // it is made to point away from that side, so the force below, against the
                    // normal, pushes the agent off the wall.
                    var orthToSegDir = new Vector2(-1 * (segment.End.Z - segment.Start.Z),
                        (segment.End.X - segment.Start.X));
                    if (orthToSegDir.DotProduct(tagVector) > 0 & prevents_collision)
                    {
                        orthToSegDir = new Vector2((segment.End.Z - segment.Start.Z),
                            -1 * (segment.End.X - segment.Start.X));
                    }

                    // Wall at distance d: (d - 0.1 - r) / (d - r)^steepness, negative, so the
                    // force points against the normal. The gap d - r is kept from falling below
                    // 1/1000, so the force grows very large at the wall but stays finite; raising
                    // steepness makes it grow faster.
                    force = orthToSegDir * ((d - d_low - radiusAgent) / Math.Pow(Math.Max(d - radiusAgent, 10e-4), steepness));
                }
                else
                {
                    force = new Vector2(0, 0);
                }
                segmentDistByVector.Add(new Tuple<LineSegment, Vector2>(segment, force));
            }

            // Aggregate all forces
            var forceAggregated = new Vector2(0, 0);
            foreach (var s in segmentDistByVector)
            {
                forceAggregated += s.Item2;
            }

            return forceAggregated;
        }
    }
}
