/*
 * Declares a five-member enum; Timeout is 0, the default value.
 */
namespace TeltaLix.UI.Shapes
{
    public enum TransitionType
    {
        Timeout,
        Rate,
        Condition,
        Message,
        AgentArrival
    }
}
