/*
 * Base for steering behaviours that move an agent through a Simio travel-steering context.
 * BeginSteer stores the current context and picks the step's time interval. Most movement methods
 * set a preferred movement on that context and call RegisterNextEvent. RegisterNextEvent schedules
 * the next Steer call at TimeNow + TimeInterval, which keeps the steering loop running. FinishMove
 * ends the movement without scheduling, which stops the loop. CurrentContext must be set before
 * any movement method is called.
 */
using SimioAPI;
using SimioAPI.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.TravelSteeringBehaviors.AgentTravelSteeringBehavior;
using TeltaLix.Utils;
using TeltaLix.Types;
using TeltaLix.Extensions;
using System;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior
{
    public abstract class SteeringBehaviorBase : ISteering
    {
        private readonly IExpressionPropertyReader _updateTimeInterval;

        public abstract void Steer(ITravelSteeringBehaviorContext context);

        protected SteeringBehaviorBase(AgentBase agent)
        {
            Agent = agent;
            // Read once per behaviour. The as cast leaves this null if the property is not an
            // expression property.
            _updateTimeInterval = GlobalData.SteeringBehaviorProperties.GetProperty("UpdateTimeInterval") as IExpressionPropertyReader;
        }

        protected GlobalDataBase GlobalData => AgentLibraryAddIn.Context.ExecutionContext.GlobalData;

        protected AgentBase Agent { get; }

        protected bool BeginSteer(ITravelSteeringBehaviorContext context)
        {
            CurrentContext = context;

            // The agent's own interval takes precedence over the model-wide UpdateTimeInterval
            // property.
            if (Agent.TimeInterval != null)
            {
                TimeInterval = Agent.TimeInterval.Value;
            }
            else if (PropertyUtilities.TryGetPositiveDoubleValue(_updateTimeInterval, context, out var timeInterval))
            {
                // Only a positive value is accepted. If there is none, BeginSteer fails and no
                // step is taken.
                TimeInterval = timeInterval;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stays null until BeginSteer or one of the context overloads sets it. Every movement
        /// method reads it.
        /// </summary>
        protected ITravelSteeringBehaviorContext CurrentContext { get; set; }

        /// <summary>
        /// MoveTo and SetLocation may shorten this value, and it stays shortened until the next
        /// BeginSteer sets it again.
        /// </summary>
        public double TimeInterval { get; set; }

        /// <summary>
        /// Stops the entity facing its current direction and reports the movement finished. No next
        /// event is scheduled, so steering ends here.
        /// </summary>
        public void FinishMove()
        {
            CurrentContext.SetPreferredMovement(new TravelSteeringMovement
            {
                Direction = CurrentContext.EntityData.UnitDirection,
                Velocity = 0,
                OrientInTheSameDirection = true,
                Acceleration = 0,
                AccelerationDuration = 0,
                AccelerationDirection = new FacilityDirection(0, 0, 0),
            });
            CurrentContext.MovementFinished();
        }

        public void DoNotMove()
        {
            // Only the velocity is set. The other movement fields keep their defaults.
            CurrentContext.SetPreferredMovement(new TravelSteeringMovement { Velocity = 0 });
            RegisterNextEvent();
        }

        public void Continue()
        {
            RegisterNextEvent();
        }

        public void MoveTo(Vector3 target, double? newVelocity = null)
        {
            // Heads toward the target at the given velocity or the entity's desired velocity. The
            // interval is cut so the next step happens on arrival. For example, from (0,0,0) to
            // (3,4,0) at velocity 2 the ratio is 5/2 = 2.5, so an interval of 10 becomes 2.5.
            var difference = target - CurrentContext.EntityData.Location.ToVector3();
            var direction = difference.Normalize();
            var nextMovement = new TravelSteeringMovement
            {
                Direction = new FacilityDirection(direction.X, direction.Y, direction.Z),
                Velocity = newVelocity ?? CurrentContext.EntityData.DesiredVelocity,
                OrientInTheSameDirection = true
            };
            CurrentContext.SetPreferredMovement(nextMovement);

            var distanceIntervalRatio = difference.Magnitude / nextMovement.Velocity;
            if (distanceIntervalRatio < TimeInterval)
            {
                TimeInterval = distanceIntervalRatio;
            }

            RegisterNextEvent();
        }

        /// <summary>
        /// A 2D direction lies in the plane with zero third component.
        /// </summary>
        public void Move(Vector2 direction, double? newVelocity = null) => Move(new Vector3(direction.X, direction.Y, 0), newVelocity);

        public void Move(Vector3 direction, double? newVelocity = null)
        {
            direction = direction.Normalize();
            // The vector's Y and Z are swapped here, so a Vector2 (x, y) becomes facility
            // direction (x, 0, y). MoveTo does not swap them. The default velocity is the entity's
            // current velocity, not its desired velocity.
            CurrentContext.SetPreferredMovement(new TravelSteeringMovement
            {
                Direction = new FacilityDirection(direction.X, direction.Z, direction.Y),
                Velocity = newVelocity ?? CurrentContext.EntityData.Velocity,
                OrientInTheSameDirection = true
            });
            RegisterNextEvent();
        }

        public void SetLocation(Vector3 location)
        {
            var position = CurrentContext.EntityData.Location.ToVector3();
            var distance = location - position;
            var velocity = 3600000;
            CurrentContext.SetPreferredMovement(new TravelSteeringMovement
            {
                Direction = new FacilityDirection(distance.X, distance.Y, distance.Z),
                Velocity = velocity,
                OrientInTheSameDirection = true
            });
            // The interval becomes the time needed to cover the distance at that velocity, so the
            // next Steer comes once the jump is done. The direction is left unnormalized.
            TimeInterval = distance.Magnitude / velocity;

            RegisterNextEvent();
        }

        /// <summary>
        /// The lambda reads CurrentContext when the event fires, so it uses whatever context is
        /// current then. For example, at TimeNow 10 with TimeInterval 0.5, the next Steer runs at
        /// 10.5.
        /// </summary>
        protected void RegisterNextEvent()
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            CurrentContext.Calendar.ScheduleEvent(CurrentContext.Calendar.TimeNow + TimeInterval, null, _ => Steer(CurrentContext));
        }

        /// <summary>
        /// These overloads set the context first, so subclasses can move the agent outside
        /// BeginSteer.
        /// </summary>
        protected void FinishMove(ITravelSteeringBehaviorContext context)
        {
            CurrentContext = context;
            FinishMove();
        }

        protected void DoNotMove(ITravelSteeringBehaviorContext context)
        {
            CurrentContext = context;
            DoNotMove();
        }

        protected void Move(ITravelSteeringBehaviorContext context, Vector2 direction, double? newVelocity = null)
        {
            CurrentContext = context;
            Move(direction, newVelocity);
        }

        protected void SetLocation(ITravelSteeringBehaviorContext context, Vector3 location)
        {
            CurrentContext = context;
            SetLocation(location);
        }

        protected void RegisterNextEvent(ITravelSteeringBehaviorContext context)
        {
            CurrentContext = context;
            RegisterNextEvent();
        }

        /// <summary>
        /// Passes the movement to the context unchanged and keeps the steering loop running.
        /// </summary>
        public void SetPreferredMovement(TravelSteeringMovement movement)
        {
            CurrentContext.SetPreferredMovement(movement);
            RegisterNextEvent();
        }
    }
}
