/*
 * Contract for perceptions: turn the agent's position, target, radius and a steepness exponent
 * into a 2D force added to steering.
 */
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.Types;
using TeltaLix.Types.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.Perception
{
    public abstract class PerceptionBase
    {
        public abstract Vector2 PerceiveForce(IExecutionContext context, Vector2 current, Vector2 target,
            double radiusAgent, int steepness = 1);
    }
}
