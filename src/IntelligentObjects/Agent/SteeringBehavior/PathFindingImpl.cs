/*
 * Steers an agent through free space toward a place chosen from the shared place data, following a
 * computed path one intermediate target at a time. Each step adds a driving force toward the next
 * target to wall and fire repulsion and, when nearby agents are predicted to collide, an evasive
 * force. It integrates the sum into a velocity change, then shortens or stops the step when the
 * move would cross a wall. Per-agent fields kept across steps (place-change timer, backtracking
 * counter, replanning flag, last intermediate target) decide whether the agent stands, replans or
 * moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimioAPI;
using SimioAPI.Extensions;
using TeltaLix.Algorithms.AStar;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.Perception;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;
using TeltaLix.Utils;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior
{
    /// <summary>
    /// The fields below carry decisions from one steering step to the next, so a step that returns
    /// early still leaves them set for the following one.
    /// </summary>
    public class PathFindingImpl : SteeringBehaviorBase
    {
        /// <summary>
        /// Time after which the agent's place is cleared and a new one chosen; it starts at
        /// DateTime.MinValue, so the first step that reaches the place check clears the place.
        /// </summary>
        private DateTime nextPlaceChange;
        /// <summary>
        /// Distance to the intermediate target at the previous backtracking check, compared with
        /// the new distance to detect lack of progress.
        /// </summary>
        private double lastDistance = double.MaxValue;
        /// <summary>
        /// Set when the path has no next target left; the agent then stands until its place
        /// changes.
        /// </summary>
        private bool targetReached;
        /// <summary>
        /// Counts checks toward the same intermediate target in which the distance did not shrink;
        /// reaching MAX_BACKCOUNT stops the agent and later triggers a replan.
        /// </summary>
        private int backwardingCounter;
        private Vector2 lastNextIntermediateTarget;
        private const int MAX_BACKCOUNT = 4;
        /// <summary>
        /// Earliest time at which a stopped, stuck agent may start moving again and replan; set 10
        /// to 90 seconds ahead.
        /// </summary>
        private DateTime nextTryForwarding;
        /// <summary>
        /// True on the first step and after a place location or path cannot be resolved; the next
        /// step then starts over, placing the agent in its initial place if it has one.
        /// </summary>
        private bool isNew = true;
        /// <summary>
        /// When true, the next step that gets a location recomputes the path from the agent's
        /// current position before moving.
        /// </summary>
        private bool computeNewPathCounter;
        private readonly Perception.WallPerception wallperception;
        private readonly Perception.FirePerception fireperception;

        /// <summary>
        /// Both perceptions read the agent's global data, so they see the same walls and fires as
        /// the place and path code.
        /// </summary>
        public PathFindingImpl(AgentBase agent) : base(agent)
        {
            wallperception = new Perception.WallPerception(agent.GlobalData);
            fireperception = new Perception.FirePerception(agent.GlobalData);
        }

        /// <summary>
        /// The step runs only when BeginSteer accepts this call.
        /// </summary>
        public override void Steer(ITravelSteeringBehaviorContext context)
        {
            if (BeginSteer(context))
            {
                DoSteer(context);
            }
        }

        /// <summary>
        /// Each step ends by standing, finishing, moving or returning early; the order of checks
        /// matters because later ones rely on flags reset by earlier ones.
        /// </summary>
        private void DoSteer(ITravelSteeringBehaviorContext context)
        {
            if (isNew)
            {
                isNew = false;
                // Only a new agent, or one sent back here after a failed lookup, is moved into its
                // initial place; with no initial place the step goes on normally.
                var initialPlace = this.Agent.GetInitialPlace();
                if (initialPlace != null)
                {
                    var initialLocation = initialPlace.GetRandomLocation();
                    SetLocation(context, initialLocation);
                    return;
                }
            }

            double? velocity = null;
            var redirect = false;
            // Any health change from the initial value puts the agent in redirect mode for this
            // step: it moves at its desired velocity, asks for a redirected place, and drops
            // reached-target and backtracking state.
            if (!this.Agent.GetInitialHealth().IsAboutEqual(this.Agent.Health))
            {
                velocity = this.Agent.DesiredVelocity;
                redirect = true;
                targetReached = false;
                backwardingCounter = 0;
                computeNewPathCounter = false;
            }

            // A dead agent never moves, even when it was just redirected above.
            if (this.Agent.Health <= 0)
            {
                DoNotMove(context);
                return;
            }

            var current = this.Agent.Location.ToVector2();
            // This agent and others are treated as discs of radius 0.1 for wall, fire and
            // collision checks.
            var radiusAgent = 0.1;
            double radiusOtherAgent = 0.1;

            var now = context.CurrentTime();

            // Fire force at the agent's own position, used here only to tell whether a fire is
            // close enough to make the agent leave.
            var fromFire = fireperception.PerceiveForce(context, current, current, radiusAgent);

            // A new place is taken when the timer has run out, or when a fire is near and the
            // agent is at its target or standing; e.g. an agent waiting at its target next to a
            // spreading fire leaves on this step.
            if (nextPlaceChange < now || fromFire.Magnitude > 0 && (targetReached || (velocity ?? this.Agent.Velocity) <= 0))
            {
                this.Agent.GlobalData.Places.ClearPlace(this.Agent);
                // The next place change is drawn 300 to 600 seconds ahead.
                nextPlaceChange = now.AddSeconds(Util.GetRandomInt(300, 600));
                targetReached = false;
                velocity = this.Agent.DesiredVelocity;
                backwardingCounter = 0;
                computeNewPathCounter = false;
            }
            else
            {
                if (targetReached)
                {
                    DoNotMove(context);
                    return;
                }

                // A standing agent resumes only after being stuck MAX_BACKCOUNT times with its
                // retry time passed, or when a replan is already pending; otherwise it keeps
                // standing.
                if ((velocity ?? this.Agent.Velocity) <= 0)
                {
                    if (backwardingCounter >= MAX_BACKCOUNT && nextTryForwarding < now)
                    {
                        backwardingCounter = 0;
                        velocity = this.Agent.DesiredVelocity;
                        // Stuck long enough: replan the path from here instead of continuing on
                        // the old one.
                        computeNewPathCounter = true;
                    }
                    else if (computeNewPathCounter)
                    {
                        velocity = this.Agent.DesiredVelocity;
                    }
                    else
                    {
                        DoNotMove(context);
                        return;
                    }
                }
            }

            // redirect is true only on steps where health differs from its initial value.
            var place = this.Agent.GlobalData.Places.GetDesiredPlace(this.Agent, now, redirect);
            if (place == null)
            {
                DoNotMove(context);
                return;
            }

            var ori = this.Agent.UnitDirection;

            // With no location for this agent at the place, the step ends without a movement and
            // the next step starts over.
            if (!place.TryGetLocation(this.Agent, out var location))
            {
                isNew = true;
                return;
            }

            var path = location.Path;
            if (computeNewPathCounter)
            {
                // Replans from the current position; if the first node of the new path lies within
                // a wall's reach, the start is shifted one grid cell (1 / PathFindingResolution)
                // along the wall's push and the path is planned again.
                var loc = this.Agent.Location.ToVector2();
                location = place.RecomputePath(this.Agent, loc, location);
                path = location.Path;
                var next = path.First;
                if (next.HasValue)
                {
                    var wallforce = wallperception.PerceiveForce(context, loc, next.Value, radiusAgent);
                    if (wallforce.Magnitude > 0)
                    {
                        loc = loc + wallforce.Normalize() * 1 / this.Agent.GlobalData.PathFindingResolution;
                        location = place.RecomputePath(this.Agent, loc, location);
                        path = location.Path;
                    }
                }

                computeNewPathCounter = false;
                backwardingCounter = 0;
                // Zeroing the stored target makes the next backtracking check treat the upcoming
                // target as new and count afresh.
                lastNextIntermediateTarget = new Vector2(0, 0);
            }

            // Both lookups must succeed; the second overwrites nextNodeVector with the
            // intermediate target actually steered to.
            if (!(path.TryGetNextVector2(current, out var nextNodeVector) && path.TryGetNextIntermediateTarget(current,
                lastNextIntermediateTarget, out nextNodeVector)))
            {
                // No next target but a nearest node on the path means the end was reached: a sink
                // place finishes the movement, any other place holds the agent there.
                if (path.GetNearestNode(current) != null)
                {
                    targetReached = true;
                    if (place.IsSinkPlace)
                    {
                        FinishMove(context);
                    }
                    else
                    {
                        DoNotMove(context);
                    }

                    return;
                }

                // Within two grid cells of the place location the agent just holds; farther away
                // the step starts over.
                if (location.Location.IsAboutEqual(this.Agent.Location,
                    1 / this.Agent.GlobalData.PathFindingResolution * 2))
                {
                    DoNotMove(context);
                    return;
                }

                isNew = true;
                return;
            }

            // Velocities are hourly rates; dividing by 3600 puts them on the same per-second scale
            // as the TimeInterval * 3600 terms below.
            var speed = (velocity ?? context.EntityData.Velocity) / 3600;
            // Current heading scaled by current speed, reduced to the ground plane by taking its X
            // and Z parts.
            var oriVelocity = ori * context.EntityData.Velocity / 3600;
            var velo_direction = new Vector2(oriVelocity.dX, oriVelocity.dZ);

            // compute new point
            var n = nextNodeVector - current;
            var direction = n / n.Magnitude;

            // Trade-off compute & relaxation time. And responsiveness for linear path
            // Smaller relaxation time, indicates that the agent changes it velocity quickly
            var relaxationTime = 0.30;

            // Pulls the agent toward its speed along the path direction within the relaxation
            // time; e.g. 1.2 per second over 0.30 gives 4 per second squared.
            var driving = 1 / relaxationTime * (speed * direction); // newForce / weight


            // Wall force uses the intermediate target, so WallPerception orients each wall normal
            // relative to where the agent is heading.
            var vFromWall = wallperception.PerceiveForce(context, current, nextNodeVector, radiusAgent);
            var vFromFire = fireperception.PerceiveForce(context, current, nextNodeVector, radiusAgent);

            /* Simulate the desired force */
            var v_i_des = velo_direction +
                               (vFromWall + vFromFire + driving) * TimeInterval * 3600;

            /* Simulate the desired force for other moving agents */
            var collisions = new List<Collision>();

            // minimal collision time
            int T_min = 6;

            // agents to take into account (num(collision) < artInd)
            int artInd = 5;

            // all other moving agents, in ascending order of the distance
            #region Evade_others
            foreach (var otherAgent in this.Agent.AgentsInFreespace(this.Agent.ElementTypeName)
                .Where(x => x.Health > 0)
                .OrderBy(x => x.Location.ToVector2().Distance(current))
                .Take(2 * artInd))
            {
                // Self is skipped after the nearest ten are taken, so when this agent is among
                // them only nine others are checked.
                if (otherAgent == this.Agent)
                {
                    continue;
                }

                var pos_j = otherAgent.Location;
                var v_j = otherAgent.UnitDirection * otherAgent.Velocity / 3600;
                var v_j2 = new Vector2(v_j.dX, v_j.dZ);

                // equation to calculate the time till collision of two agents
                // retrieved from: Helbing, D., et al.: Simulating dynamical features of escape panic. Nature 407, 487–490 (2000)
                var x_1 = current.X;
                var y_1 = current.Y;
                var x_2 = pos_j.X;
                var y_2 = pos_j.Z;
                var r_1 = radiusAgent;
                // The other agent is taken to be as large as this one.
                var r_2 = radiusOtherAgent;
                // Relative velocity uses this agent's desired velocity, so the test predicts
                // collisions for the move it is about to make.
                var diff_v = v_i_des - v_j2;
                var d_x = diff_v.X;
                var d_y = diff_v.Y;
                // The two roots of |p1 - p2 + t·dv| = r1 + r2, the times when the discs touch;
                // e.g. agents 1 apart closing at 1 per second with radii summing to 0.2 give 0.8
                // and 1.2. A negative discriminant makes both roots NaN, so no branch below
                // records a collision.
                var d_t_1 = (-.5 * Math.Sqrt(Math.Pow(-2 * x_2 * d_x - 2 * y_2 * d_y + 2 * x_1 * d_x + 2 * y_1 * d_y, 2) -
                                             4 * (Math.Pow(d_x, 2) + Math.Pow(d_y, 2)) * (Math.Pow(x_2, 2) -
                                                                                          2 * x_2 * x_1 +
                                                                                          Math.Pow(y_2, 2) -
                                                                                          2 * y_2 * y_1 +
                                                                                          Math.Pow(x_1, 2) +
                                                                                          Math.Pow(y_1, 2) -
                                                                                          Math.Pow(r_1 + r_2, 2))) +
                             x_2 * d_x + y_2 * d_y -
                             x_1 * d_x - y_1 * d_y) / (Math.Pow(d_x, 2) + Math.Pow(d_y, 2));
                var d_t_2 = (0.5 * Math.Sqrt(Math.Pow(-2 * x_2 * d_x - 2 * y_2 * d_y + 2 * x_1 * d_x + 2 * y_1 * d_y, 2) -
                                             4 * (Math.Pow(d_x, 2) + Math.Pow(d_y, 2)) * (Math.Pow(x_2, 2) -
                                                                                          2 * x_2 * x_1 +
                                                                                          Math.Pow(y_2, 2) -
                                                                                          2 * y_2 * y_1 +
                                                                                          Math.Pow(x_1, 2) +
                                                                                          Math.Pow(y_1, 2) -
                                                                                          Math.Pow(r_1 + r_2, 2))) +
                             x_2 * d_x + y_2 * d_y -
                             x_1 * d_x - y_1 * d_y) / (Math.Pow(d_x, 2) + Math.Pow(d_y, 2));

                // Zero relative velocity divides by zero; infinite roots are skipped here and NaN
                // roots fail every test below.
                if (double.IsInfinity(d_t_1) || double.IsInfinity(d_t_2))
                {
                    continue;
                }

                // if t_min is negative and t_max is positive then the agents are "currently" colliding
                if (d_t_1 < 0 && 0 < d_t_2 || d_t_2 < 0 && 0 < d_t_1)
                {
                    // Discs already overlap: the collision is immediate and gets the full weight
                    // when forces are summed.
                    collisions.Add(new Collision {Agent = otherAgent, Time = 0, Velocity = v_j2});
                    continue;
                }

                // negative t_min and negative t_max result in agents movement away from or drifting past one another (avoiding a collision) 
                if (d_t_1 > 0 && d_t_2 > 0)
                {
                    // The earlier root is the time of first contact; only contacts within T_min
                    // seconds are kept.
                    var d_t = Math.Min(d_t_1, d_t_2);
                    if (d_t < T_min)
                    {
                        collisions.Add(new Collision {Agent = otherAgent, Time = d_t, Velocity = v_j2});
                    }
                }
            }
            #endregion

            /* Collision handling */
            #region Collision_Handling
            var randVect = new Vector2(Util.GetRandomDouble(-5, 5), Util.GetRandomDouble(-5, 5));
            // randVect is added to the force in every collision case, but without collisions only
            // while the agent is backtracking.
            if (collisions.Any())
            {
                /* ascending order of the collision time, until artInd => num_colliding_agents < artInd */
                collisions = collisions
                    .OrderBy(i => i.Time)
                    .Take(artInd)
                    .ToList();

                /* compute newDirection */
                var attraction = new Vector2(0, 0);
                // Each evasive force is weighted 1 for an immediate collision and 1 / (2t)
                // otherwise; e.g. t = 0.8 gives 0.625, so nearer collisions count more.
                foreach (Collision col in collisions)
                {
                    attraction += ComputeEvasiveForce(this.Agent, col, v_i_des, radiusAgent, radiusOtherAgent) *
                                  (col.Time.IsZero() ? 1 : 1 / (col.Time * 2));
                }

                var F = driving + vFromWall + vFromFire + attraction + randVect;
                var v_i = IntegrateForce(F);

                // The integrated change is added to the desired velocity, giving the move vector
                // passed to the wall check and to Move.
                var nxt_vec = v_i_des + v_i;

                // Wall checking and adjust to new movement
                var wallSteepness = 1;
                // CheckWall returns false while a wall hit would leave a step too short to take;
                // each retry recomputes the wall force with a higher steepness exponent, pushing
                // harder off the wall. CheckWall may also shorten TimeInterval or set velocity to
                // zero.
                while (CheckWall(this.Agent, nxt_vec, ref velocity) == false)
                {
                    vFromWall = wallperception.PerceiveForce(context, current, nextNodeVector, radiusAgent, ++wallSteepness);
                    F = driving + vFromWall + vFromFire + attraction + randVect;
                    v_i = IntegrateForce(F);
                    nxt_vec = v_i_des + v_i;
                }

                // note if velocity ist zero the agent stucked in an infinity loop between backtracking and ending movement,
                // because he stucked in a site of densefile blocking his computed path
                // Should be handled in BP: Place direct to place where the agent stucked => arriving solves the problem
                if (velocity.HasValue && velocity.Value.IsZero())
                {
                    // Velocity set to zero means the agent is already at a wall; it stands, facing
                    // its target, until the retry time.
                    DoNotMoveWithNextTryForwarding(context, nextNodeVector);
                    return;
                }

                // A false result means the agent was already stopped for not making progress.
                if (!CheckBacktracking(context, this.Agent, nextNodeVector, nxt_vec))
                {
                    return;
                }

                Move(context, nxt_vec, velocity);

                return;
            }
            #endregion


            // Without collisions the same forces are used, with the random vector only while
            // backtracking has been counted.
            var v_i_total = driving + vFromWall + vFromFire;
            if (backwardingCounter > 0)
            {
                v_i_total += randVect;
            }

            var v_i_end = IntegrateForce(v_i_total);

            var next_vec2 = v_i_des + v_i_end;

            // see above (in collision)
            var wallSteepness2 = 1;
            // Same wall-retry loop as in the collision branch.
            while (CheckWall(this.Agent, next_vec2, ref velocity) == false)
            {
                vFromWall = wallperception.PerceiveForce(context, current, nextNodeVector, radiusAgent, ++wallSteepness2);
                v_i_total = driving + vFromWall + vFromFire + (backwardingCounter > 0 ? randVect : new Vector2(0, 0));
                v_i_end = IntegrateForce(v_i_total);
                next_vec2 = v_i_des + v_i_end;
            }

            if (velocity.HasValue && velocity.Value.IsZero())
            {
                DoNotMoveWithNextTryForwarding(context, nextNodeVector);
                return;
            }

            if (!CheckBacktracking(context, this.Agent, nextNodeVector, next_vec2))
            {
                return;
            }

            Move(context, next_vec2, velocity);
        }

        /// <summary>
        /// Stops the agent facing its intermediate target and sets the time after which a stuck
        /// agent may replan; CheckBacktracking stops agents the same way.
        /// </summary>
        private void DoNotMoveWithNextTryForwarding(ITravelSteeringBehaviorContext context,
            Vector2 nextIntermediateTarget)
        {
            nextTryForwarding = context.CurrentTime().AddSeconds(Util.GetRandomInt(10, 90));
            // change the agent's motion: translation (velocity = 0)
            context.SetPreferredMovement(new TravelSteeringMovement
            {
                Direction = new FacilityDirection(
                    (nextIntermediateTarget - this.Agent.Location.ToVector2()).X,
                    0,
                    (nextIntermediateTarget - this.Agent.Location.ToVector2()).Y),
                Velocity = 0,
                OrientInTheSameDirection = true
            });

            RegisterNextEvent(context);
        }

        /*
         * using Numerical Euler Method to integrate forces
         */
        private Vector2 IntegrateForce(Vector2 F)
        {
            // Steps time by 10e-4 (0.001, not 0.0001) up to h seconds, adding F · 0.001 each time,
            // so the result is about F · h; e.g. a TimeInterval of one second (1/3600 hour) gives
            // about 1001 steps and roughly 1.001 · F.
            float t = 0;
            var h = TimeInterval * 3600; // stepsize
            Vector2 v_i = new Vector2(0, 0);
            Vector2 x_i = new Vector2(0, 0);

            while (t <= h)
            {
                v_i += F * 10e-4f;
                x_i += v_i * 10e-4f;
                t += 10e-4f;
            }

            return v_i;
        }

        /// <summary>
        /// Predicted collision with one other agent: time until contact (0 if already overlapping)
        /// and that agent's ground-plane velocity.
        /// </summary>
        private struct Collision
        {
            public AgentBase Agent;
            public double Time;
            public Vector2 Velocity;
        }

        /// <summary>
        /// Pushes this agent away from where the other agent will be at the collision time, with a
        /// strength that depends on how far off that meeting is.
        /// </summary>
        private Vector2 ComputeEvasiveForce(AgentBase agent, Collision collision, Vector2 v_i_des, double r_i,
            double r_j)
        {
            var vertx_i = agent.Location.ToVector2();
            // Both agents are projected forward by the collision time, this one with its desired
            // velocity, the other with its current velocity.
            var bar1 = vertx_i + collision.Time * v_i_des;
            var bar2 = collision.Agent.Location.ToVector2() + collision.Time * collision.Velocity;
            // Unit vector from the other agent's projected position to this one's, the direction
            // of the push.
            var e = (bar1 - bar2) / (bar1 - bar2).Magnitude;
            // Distance this agent travels to its projected point plus the gap between the two
            // projected discs.
            double distance = (bar1 - vertx_i).Magnitude +
                              ((bar1 - bar2).Magnitude - r_i - r_j);
            int d_low = 1;
            int d_step = 8;
            double d_high = 10;
            double s_max = 1;
            double C = 3;
            double F = 0;

            // Strength by distance: s_max / distance + C below 1 (0.5 gives 2 + 3 = 5), C from 1
            // to 8, falling linearly to 0 between 8 and 10 (9 gives 1.5), and 0 beyond; a distance
            // of zero or less leaves 0.
            if (0 < distance && distance < d_low)
            {
                F = s_max / distance + C;
            }
            else if (d_low <= distance && distance < d_step)
            {
                F = C;
            }
            else if (d_step <= distance && distance <= d_high)
            {
                F = C * ((d_high - distance) / (d_high - d_step));
            }
            else if (d_high <= distance)
            {
                F = 0;
            }

            return F * e;
        }

        /// <summary>
        /// Detects lack of progress toward the intermediate target and stops the agent when it
        /// persists; true means the caller may move.
        /// </summary>
        private bool CheckBacktracking(ITravelSteeringBehaviorContext context, AgentBase agent,
            Vector2 nextIntermediateTarget, Vector2 newDirection)
        {
            var backward = true;
            // A new intermediate target resets the count, and the distance to it is where the
            // next comparison starts.
            if (lastNextIntermediateTarget != nextIntermediateTarget)
            {
                backwardingCounter = 0;
                lastDistance = agent.Location.ToVector2().Distance(nextIntermediateTarget);
            }
            else
            {
                var distanceToNeighbor = agent.Location.ToVector2().Distance(nextIntermediateTarget);
                // backtracking check
                if (distanceToNeighbor >= lastDistance)
                {
                    // A check in which the distance did not shrink is counted, and later progress
                    // does not lower the count; it is reset by a new target, a replan, a place
                    // change or a health change.
                    backwardingCounter++;
                }

                lastDistance = distanceToNeighbor;
                // backward is true when a step of 1/1000 along the planned move brings the agent
                // closer to the target; a move pointing away from it gives false.
                backward = (agent.Location.ToVector2() + newDirection.Normalize() / 1000).Distance(
                               nextIntermediateTarget) <
                           distanceToNeighbor;
            }

            lastNextIntermediateTarget = nextIntermediateTarget;

            // Stops only when the planned move does not bring the agent closer and at least
            // MAX_BACKCOUNT non-shrinking checks have built up.
            if (!backward && (backwardingCounter >= MAX_BACKCOUNT))
            {
                nextTryForwarding = context.CurrentTime().AddSeconds(Util.GetRandomInt(10, 90));
                // change the agent's motion: translation (velocity = 0)
                context.SetPreferredMovement(new TravelSteeringMovement
                {
                    Direction = new FacilityDirection(
                        (nextIntermediateTarget - agent.Location.ToVector2()).X,
                        0,
                        (nextIntermediateTarget - agent.Location.ToVector2()).Y),
                    Velocity = 0,
                    OrientInTheSameDirection = true
                });

                RegisterNextEvent(context);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the planned step over one TimeInterval against every wall: a hit far enough away
        /// shortens TimeInterval so the step ends about 0.001 before the wall, a hit almost at the
        /// agent sets newVelocity to 0, and a hit leaving a step under 1/1000 long returns false so
        /// the caller pushes harder off the wall.
        /// </summary>
        private bool CheckWall(AgentBase agent, Vector2 direction, ref double? newVelocity)
        {
            var velo = newVelocity ?? agent.Velocity;
            // Displacement over one interval at the effective velocity.
            var dir = direction.Normalize() * velo * TimeInterval;
            var loc = agent.Location.ToVector2();
            foreach (var segment in this.Agent.GlobalData.Segments)
            {
                var targetSegment = new LineSegment(loc, loc + dir, segment.Height);
                if (segment.TryIntersect(targetSegment, out var hitPoint, true))
                {
                    var traveledDist = loc - new Vector2(hitPoint.X, hitPoint.Z);
                    // Fraction of the interval that brings the agent to 0.001 short of the hit
                    // point; e.g. a step of length 2 hitting a wall at 1 gives 0.4995 ·
                    // TimeInterval.
                    var timeStep = ((traveledDist.Magnitude - 10e-4) * TimeInterval) /
                                   targetSegment.Length();
                    if (timeStep < 1e-6)
                    {
                        newVelocity = 0;
                        return true;
                    }

                    if (velo * timeStep * 1000 < 1)
                    {
                        return false;
                    }
                    else
                    {
                        // The shortened TimeInterval carries into later reads, including time
                        // steps for the remaining walls and IntegrateForce on a retry.
                        TimeInterval = timeStep;
                    }
                }
            }

            return true;
        }
    }
}
