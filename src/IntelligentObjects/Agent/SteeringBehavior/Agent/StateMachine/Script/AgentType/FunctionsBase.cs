using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType
{
    //You can add any variable, method, property, etc to both the base class or the derived
    //Methods in the derived class will "override" methods in the base class if they have the same signature
    //(have the exact same name, return type, and parameter set)
    public abstract class FunctionsBase : ApiBase
    {
        /// <summary>
        /// Only forwards the agent type and agent to ApiBase so that Functions inherits its state
        /// and messaging access.
        /// </summary>
        protected FunctionsBase(API.IAgentType agentType, IAgent agent) : base(agentType, agent)
        {
        }
    }
}
