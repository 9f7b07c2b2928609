/*
 * Validation message severity; values rise from 0 for Info to 2 for Error.
 */
namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    public enum ValidationMessageLevel
    {
        Info,
        Warning,
        Error,
    }

}
