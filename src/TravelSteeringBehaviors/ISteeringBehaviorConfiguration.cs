namespace TeltaLix.TravelSteeringBehaviors
{
    /// <summary>
    /// Configuration applied from the agent management form and handed to a steering behaviour
    /// definition.
    /// </summary>
    public interface ISteeringBehaviorConfiguration
    {
    }
}
