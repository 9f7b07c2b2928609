/*
 * Movement strategy: it steers an agent through an ISteering, reports its current MovingAction,
 * and may offer a new update interval.
 */
using SimioAPI;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public interface IMovingLogic
    {
        bool TryGetNewTimeInterval(out double newUpdateInterval);
        void DoSteer(ISteering steering, IAgent agent);
        MovingAction CurrentAction { get; }
    }
}
