/*
 * An immutable record of one validation finding, with an id, a message text and a severity level,
 * all fixed at construction.
 */
namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public class ValidationMessage
    {
        public ValidationMessage(string id, string message, ValidationMessageLevel level)
        {
            Id = id;
            Message = message;
            Level = level;
        }

        public string Id { get; }

        public string Message { get; }

        public ValidationMessageLevel Level { get; }
    }
}
