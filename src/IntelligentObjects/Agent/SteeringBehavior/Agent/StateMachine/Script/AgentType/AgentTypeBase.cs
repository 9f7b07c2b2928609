using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType
{
    //You can add any variable, method, property, etc to both the base class or the derived
    //Methods in the derived class will "override" methods in the base class if they have the same signature
    //(have the exact same name, return type, and parameter set)
    public abstract class AgentTypeBase : ApiBase
    {
        /// <summary>
        /// These hooks are empty and not virtual, so a derived method with the same signature hides
        /// them, and a call through this base type still runs the empty version.
        /// </summary>
        protected AgentTypeBase(API.IAgentType agentType, IAgent agent) : base(agentType, agent)
        {
        }

        public void OnStartup()
        {
        }

        public void OnDestroy()
        {
        }

        public void OnArrival()
        {
        }

        public void OnBeforeStep()
        {
        }

        public void OnStep()
        {
        }
    }
}
