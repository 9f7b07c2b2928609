namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Perceptions
{
    /// <summary>
    /// A perception whose values are all of one kind.
    /// </summary>
    public interface IConcretePerception<T> : IPerception where T : IConcretePerceptionValue
    {
    }
}
