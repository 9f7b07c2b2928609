/*
 * Exposes an object's current health and its starting health.
 */
namespace TeltaLix.IntelligentObjects.Interfaces
{
    public interface IHealth
    {
        double GetInitialHealth();
        double Health { get; }
    }
}
