/*
 * Hands each step to an IMovingLogic: the logic steers first, then any action it currently holds
 * runs on the same steering. If the logic offers a new time interval, that interval replaces the
 * steering's.
 */
using SimioAPI;

using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public class MovingLogicAction : MovingAction
    {
        private readonly IMovingLogic logic;

        public MovingLogicAction(IMovingLogic logic)
        {
            this.logic = logic;
        }

        public override void Execute(ISteering steering, AgentBase agent)
        {
            this.logic.DoSteer(steering, agent);

            this.logic.CurrentAction?.Execute(steering, agent);

            if (this.logic.TryGetNewTimeInterval(out var interval))
            {
                steering.TimeInterval = interval;
            }
        }
    }
}
