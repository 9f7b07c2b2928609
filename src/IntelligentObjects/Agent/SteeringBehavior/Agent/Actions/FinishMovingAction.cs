/*
 * A one-shot action that stops the agent through the steering's FinishMove, ending its current
 * movement.
 */
namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public class FinishMovingAction : SimioAgentAction
    {
        public override void Execute(ISteering steering, AgentBase agent)
        {
            steering.FinishMove();
        }
    }
}
