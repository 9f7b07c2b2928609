namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine
{
    /// <summary>
    /// A state left at once through the first of its transitions whose branch condition holds, or
    /// through its default transition.
    /// </summary>
    public interface IBranchState : IState
    {
    }

    /// <summary>
    /// A state that ends the agent's chart: entering it runs the destroy hook.
    /// </summary>
    public interface IFinalState : IActionState
    {
    }
}
