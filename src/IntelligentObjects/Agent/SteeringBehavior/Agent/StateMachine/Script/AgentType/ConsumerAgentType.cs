/*
 * Holds the script bodies for a consumer agent type's state machine: hooks, state entry and exit
 * actions, transition rates, timeouts, guards, message definitions and actions. Methods that share
 * a name prefix belong to one element, for example a Rate, a Guard and an Action. Most work is
 * handed off: the constructor builds one Functions instance for this agent and copies its methods
 * into delegate fields, so the bodies call them like local functions. Exit actions lower
 * facility-wide counter states directly. Randomness comes from the IRandom in global data.
 */
using System;
using System.Collections.Generic;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType
{
    public class ConsumerAgentType : AgentTypeBase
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

        public ConsumerAgentType(IAgentType agentType, IAgent agent) : base(agentType, agent)
        {
            // Functions receives the same agentType and agent, so every delegate below acts on
            // this agent.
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

        public void _0535ccb8753811e8843340a8f066da88_OnStartupAction()
        {
        }

        public void _0535ccb8753811e8843340a8f066da88_OnDestroyAction()
        {
        }

        public void _0535ccb8753811e8843340a8f066da88_OnArrivalAction()
        {
        }

        public void _0535ccb8753811e8843340a8f066da88_OnBeforeStepAction()
        {
        }

        public void _0535ccb8753811e8843340a8f066da88_OnStepAction()
        {
        }

        public void _69e45738754a11e8843340a8f066da88_Action()
        {
            SetInitialPosition();
        }

        public void _1ad38b75754711e8843340a8f066da88_EntryAction()
        {
            EntryPotentialConsumerState();
        }

        public void _1ad38b75754711e8843340a8f066da88_ExitAction()
        {
            // Read-modify-write on the facility-wide NumberPotential state: leaving this state
            // lowers the shared count by one, so 5 becomes 4. The state must hold a boxed int.
            this.SetStateValue("NumberPotential", this.GetStateValue<int>("NumberPotential") - 1);
        }

        public void _1ad38b76754711e8843340a8f066da88_EntryAction()
        {
            EntryWantsToBuyState();
        }

        public void _1ad38b76754711e8843340a8f066da88_ExitAction()
        {
            // Same pattern for NumberWantsToBuy: leaving the state lowers that shared count by
            // one.
            this.SetStateValue("NumberWantsToBuy", this.GetStateValue<int>("NumberWantsToBuy") - 1);
        }

        public void _1ad38b77754711e8843340a8f066da88_EntryAction()
        {
            EntryConsumerState();
        }

        public void _1ad38b77754711e8843340a8f066da88_ExitAction()
        {
            // Same pattern for NumberConsumers, lowered by one on exit.
            this.SetStateValue("NumberConsumers", this.GetStateValue<int>("NumberConsumers") - 1);
        }

        public double _58bcbaa3754e11e8843340a8f066da88_Rate()
        {
            // The rate is fixed at 0.010 and depends on neither the agent nor the time.
            return .010;
        }

        public bool _58bcbaa3754e11e8843340a8f066da88_Guard()
        {
            return true;
        }

        public void _58bcbaa3754e11e8843340a8f066da88_Action()
        {
        }

        public double _618a06af754e11e8843340a8f066da88_Timeout()
        {
            // A new value is drawn from GetTriangularAverage(7, 0.15) on each call, so the timeout
            // can differ between evaluations.
            return Random.GetTriangularAverage(7, 0.15);
        }

        public bool _618a06af754e11e8843340a8f066da88_Guard()
        {
            return true;
        }

        public void _618a06af754e11e8843340a8f066da88_Action()
        {
            // When this transition fires, the agent is taken out of the queue through the
            // RemoveFromQueue delegate.
            RemoveFromQueue(Agent);
        }

        public object _4aa5a94d755011e8843340a8f066da88_MessageType()
        {
            // The message is typed as String, and its payload below is the text "ProductReady".
            return typeof(String);
        }

        public object _4aa5a94d755011e8843340a8f066da88_Message(IMessage msg)
        {
            return "ProductReady";
        }

        public bool _4aa5a94d755011e8843340a8f066da88_Guard()
        {
            return true;
        }

        public void _4aa5a94d755011e8843340a8f066da88_Action(IMessage msg)
        {
        }

        public double _9ac8e825755011e8843340a8f066da88_Timeout()
        {
            // Unlike the drawn timeout above, this one is the constant 6.
            return 6;
        }

        public bool _9ac8e825755011e8843340a8f066da88_Guard()
        {
            return true;
        }

        public void _9ac8e825755011e8843340a8f066da88_Action()
        {
        }

        public double _9ac8e826755011e8843340a8f066da88_Rate()
        {
            return 1;
        }

        public bool _9ac8e826755011e8843340a8f066da88_Guard()
        {
            return true;
        }

        public void _9ac8e826755011e8843340a8f066da88_Action()
        {
            // Sends the text "Buy" with a null argument to a randomly chosen agent.
            this.Agent.SendToRandom("Buy", null);
        }

        public object _81b06184755111e8843340a8f066da88_MessageType()
        {
            return typeof(String);
        }

        public object _81b06184755111e8843340a8f066da88_Message(IMessage msg)
        {
            return "Buy";
        }

        public bool _81b06184755111e8843340a8f066da88_Guard()
        {
            // The guard's outcome comes from RandomTrue(0.01), so whether an incoming Buy message
            // is accepted varies from call to call.
            return Random.RandomTrue(0.01);
        }

        public void _81b06184755111e8843340a8f066da88_Action(IMessage msg)
        {
        }
        /// <summary>
        /// Both properties query the execution context anew on each access, so they reflect the
        /// agents currently present for each named type.
        /// </summary>
        public IEnumerable<AgentBase> ConsumerAgent => Global.Context.ExecutionContext.AgentsInFreespace("ConsumerAgent");
        public IEnumerable<AgentBase> ProductRequestAgent => Global.Context.ExecutionContext.AgentsInFreespace("ProductRequestAgent");
    }
}
