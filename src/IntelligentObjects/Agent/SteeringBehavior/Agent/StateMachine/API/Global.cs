/*
 * Exposes the add-in's shared simulation context to script code through one short static path.
 */
namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public static class Global
    {
        public static AgentSimulationContext Context => AgentLibraryAddIn.Context;
    }
}
