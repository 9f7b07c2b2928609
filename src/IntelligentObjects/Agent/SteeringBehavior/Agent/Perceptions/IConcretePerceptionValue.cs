/*
 * Defines perception values: a base that holds an untyped value, a named state variant, and a
 * communication variant that carries a message. Perceive returns a HashSet, so values that compare
 * equal appear only once.
 */
namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Perceptions
{
    public interface IConcretePerceptionValue
    {
        object Value { get; }
    }

    public interface IStatePerceptionValue : IConcretePerceptionValue
    {
        string Name { get; }
    }

    public interface ICommunicationPerceptionValue : IConcretePerceptionValue
    {
        CommunicationMessage Message { get; }
    }

    public interface IPerception
    {
        System.Collections.Generic.HashSet<IConcretePerceptionValue> Perceive();
    }
}
