/*
 * Drives a moving body: place it, move toward a target at an optional new velocity, stop, continue
 * or finish, and adjust the update interval.
 */
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior
{
    public interface ISteering
    {
        void SetLocation(Vector3 location);
        void MoveTo(Vector3 target, double? newVelocity = null);
        void DoNotMove();
        void Continue();
        void FinishMove();
        double TimeInterval { get; set; }
    }
}
