/*
 * Moves an agent in a straight line at its current velocity and bounces it off walls. Each step
 * projects the move over one TimeInterval; if that projection crosses a wall, the heading is
 * rotated and the projection repeated from the same position until no wall is crossed. The heading
 * and velocity are then set as the preferred movement and the next event is registered.
 */
using System;
using System.Linq;
using SimioAPI;
using SimioAPI.Extensions;
using TeltaLix.Extensions;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;
using TeltaLix.Utils;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior
{
    public class PongImpl : SteeringBehaviorBase
    {
        public PongImpl(AgentBase agent) : base(agent)
        {
        }

        public override void Steer(ITravelSteeringBehaviorContext context)
        {
            if (BeginSteer(context))
            {
                DoSteer(context);
            }
        }

        private void DoSteer(ITravelSteeringBehaviorContext context)
        {
            // An agent with no velocity ends its movement instead of steering.
            if (this.Agent.Velocity <= 0)
            {
                context.MovementFinished();
                return;
            }

            var dir = this.Agent.UnitDirection;
            bool changeDir;

            do
            {
                changeDir = false;
                var newMove = dir * context.EntityData.Velocity;
                var realMove = newMove * TimeInterval;
                var vmove = new Vector3(realMove.dX, realMove.dY, realMove.dZ);

                var vlocation = new Vector3(this.Agent.Location.X, this.Agent.Location.Y, this.Agent.Location.Z);

                var target = vlocation + vmove;
                var targetSegment = new LineSegment(vlocation, target, 0);

                // Walls are tried nearest first; the first one crossed decides the turn, after
                // which the whole projection is redone.
                foreach (var segment in this.Agent.GlobalData.Segments.OrderBy(x => vlocation.Distance(x)))
                {
                    if (segment.TryIntersect(targetSegment, false))
                    {
                        var angle = segment.Angle(targetSegment);
                        // A hit within 1 degree of perpendicular turns the heading by a fixed 225
                        // degrees about the vertical axis.
                        if (Math.Abs(angle.Deg).IsAboutEqual(90, 1))
                        {
                            var rVect = dir.ToVector3().Rotate(Rotation.YRotation(new Angle(225, AngleUnits.DEGREE)));
                            dir = new FacilityDirection(rVect.X, rVect.Y, rVect.Z);
                        }
                        else
                        {
                            // Otherwise the heading is rotated by minus twice the wall angle, with
                            // up to 2 degrees of jitter added before doubling; e.g. a 30-degree
                            // hit turns it by between -64 and -56 degrees.
                            var a = new Angle((angle.Deg + 2 * Util.GetRandomDouble(-1, 1)) * -1 * 2,
                                AngleUnits.DEGREE);

                            var rVect = dir.ToVector3().Rotate(Rotation.YRotation(a));
                            dir = new FacilityDirection(rVect.X, rVect.Y, rVect.Z);
                        }
                        changeDir = true;
                        break;
                    }
                }
            } while (changeDir);

            // change the agent's motion
            context.SetPreferredMovement(new TravelSteeringMovement
            {
                Direction = dir,
                Velocity = context.EntityData.Velocity,
                OrientInTheSameDirection = true // change the agent's rotation
            });

            RegisterNextEvent(context);
        }
    }
}
