/*
 * Holds the script bodies for a product request agent type, set up like the consumer type. One
 * Functions instance for this agent supplies the delegate fields, and methods sharing a name
 * prefix form one element. The only call it makes is SendProductReady, run on entering the state
 * behind the _f9050a49 prefix. Both the condition and the guard of the _26190d26 transition return
 * true.
 */
using System;
using System.Collections.Generic;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType
{
    public class ProductRequestAgentType : AgentTypeBase
    {
        private readonly Functions func;
        private readonly Action SetInitialPosition;
        private readonly Action EntryPotentialConsumerState;
        private readonly Action EntryConsumerState;
        private readonly Action<int> SetConsumerSymbol;
        private readonly Action EntryWantsToBuyState;
        private readonly Action<IAgent> RemoveFromQueue;
        private readonly Func<IAgent> Dequeue;
        private readonly Action<IAgent> Enqueue;
        private readonly Action SendProductReady;

        public ProductRequestAgentType(IAgentType agentType, IAgent agent) : base(agentType, agent)
        {
            // Functions gets the same agentType and agent, so SendProductReady and the other
            // delegates work in this agent's context.
            func = new Functions(agentType, agent);
            SetInitialPosition = func.SetInitialPosition;
            EntryPotentialConsumerState = func.EntryPotentialConsumerState;
            EntryConsumerState = func.EntryConsumerState;
            SetConsumerSymbol = func.SetConsumerSymbol;
            EntryWantsToBuyState = func.EntryWantsToBuyState;
            RemoveFromQueue = func.RemoveFromQueue;
            Dequeue = func.Dequeue;
            Enqueue = func.Enqueue;
            SendProductReady = func.SendProductReady;
        }

        public void _782cecf2a12b11e8845540a8f066da88_OnStartupAction()
        {
        }

        public void _782cecf2a12b11e8845540a8f066da88_OnDestroyAction()
        {
        }

        public void _782cecf2a12b11e8845540a8f066da88_OnArrivalAction()
        {
        }

        public void _782cecf2a12b11e8845540a8f066da88_OnBeforeStepAction()
        {
        }

        public void _782cecf2a12b11e8845540a8f066da88_OnStepAction()
        {
        }

        public void _f9050a4aa12c11e8845540a8f066da88_Action()
        {
        }

        public void _f9050a49a12c11e8845540a8f066da88_EntryAction()
        {
            // Entering this state hands the product-ready signal to Functions through the
            // SendProductReady delegate.
            SendProductReady();
        }

        public void _f9050a49a12c11e8845540a8f066da88_ExitAction()
        {
        }

        public void _1fb46833a13611e8845540a8f066da88_Action()
        {
        }

        public bool _26190d26a13611e8845540a8f066da88_Condition()
        {
            // The condition holds on every check, so this transition is never blocked here.
            return true;
        }

        public bool _26190d26a13611e8845540a8f066da88_Guard()
        {
            return true;
        }

        public void _26190d26a13611e8845540a8f066da88_Action()
        {
        }
        /// <summary>
        /// Each access runs a fresh query, so the results follow the current agent population.
        /// </summary>
        public IEnumerable<AgentBase> ConsumerAgent => Global.Context.ExecutionContext.AgentsInFreespace("ConsumerAgent");
        public IEnumerable<AgentBase> ProductRequestAgent => Global.Context.ExecutionContext.AgentsInFreespace("ProductRequestAgent");
    }
}
