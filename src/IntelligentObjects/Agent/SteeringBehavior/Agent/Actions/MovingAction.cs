/*
 * Turns each steering step into one call on ISteering, based on a target point and a movement
 * mode. Execute checks for arrival first, so an agent within 1e-05 of the target is stopped
 * whatever the mode. Otherwise Jump places the agent on the target, Move heads towards it at the
 * optional Velocity, and Finish ends the move. DoNotMove and any other value stop the agent.
 */
using SimioAPI;

using System;

using TeltaLix.Extensions;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public class MovingAction : SimioAgentAction
    {
        private readonly Type type;

        /// <summary>
        /// A 2D target is placed in the ground plane with Y moved to Z: (3, 7) becomes (3, 0, 7).
        /// </summary>
        public MovingAction(Type type, Vector2 target) : this(type, new Vector3(target.X, 0, target.Y))
        {
        }

        public MovingAction(Type type, Vector3 target)
        {
            this.type = type;
            this.Target = target;
        }

        protected MovingAction()
        {
        }

        public override void Execute(ISteering steering, AgentBase agent)
        {
            // The static DoNotMove and Finish actions target the origin. Because arrival is
            // checked first, Finish also turns into DoNotMove when the agent stands at (0, 0, 0).
            if (this.CheckArrived(agent))
            {
                steering.DoNotMove();
                return;
            }

            if (this.type == Type.Jump)
            {
                steering.SetLocation(this.Target);
                return;
            }

            if (this.type == Type.Move)
            {
                steering.MoveTo(this.Target, this.Velocity);
                return;
            }

            if(this.type == Type.Finish)
            {
                steering.FinishMove();
                return;
            }

            steering.DoNotMove();
        }

        public bool CheckArrived(AgentBase agent)
        {
            // The target counts as reached when the agent's location matches it within a tolerance
            // of 1e-05.
            return agent.Location.ToVector3().Equals(this.Target, 1e-05);
        }

        public double? Velocity
        {
            get;
            set;
        }

        public Vector3 Target
        {
            get; private set;
        }

        /// <summary>
        /// Unlike the base default of true, a moving action reports no reset.
        /// </summary>
        public override bool Reset { get => false; }

        public static MovingAction DoNotMove
        {
            get => new MovingAction(Type.DoNotMove, new Vector3(0,0,0));
        }

        public static MovingAction Finish
        {
            get => new MovingAction(Type.Finish, new Vector3(0, 0, 0));
        }

        public enum Type
        {
            DoNotMove,
            Move,
            Jump,
            Finish
        }
    }
}
