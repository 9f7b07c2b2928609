/*
 * Moves agents through consumer states, counting entries to each state in shared state values and
 * recording each agent's current state as one digit in a shared symbol string. Agents that want to
 * buy join a first-in, first-out list stored under a shared key, and that list is created on the
 * first enqueue. SendProductReady takes the head of the list and sends it a message, while
 * RemoveFromQueue drops an agent from any position.
 */
using System.Collections.Generic;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType
{
    // Write your own derived class definition for the Agent Type object. This allows you to easily
    // access state and methods, as well as add any new methods or properties you wish. The derived
    // class name should be "Functions", and be defined within the namespace given.
    public class Functions : FunctionsBase
    {
        public Functions(IAgentType agentType, IAgent agent) : base(agentType, agent)
        {
        }

        public void SetInitialPosition()
        {
            // Places the agent at a random point with x between 10 and 40 and y between 0 and 30.
            double x_pos = Random.GetUniform(10, 40);
            double y_pos = Random.GetUniform(0, 30);
            Agent.JumpTo(new Vector2(x_pos, y_pos));
        }

        public void EntryPotentialConsumerState()
        {
            SetStateValue("NumberPotential", GetStateValue<int>("NumberPotential") + 1);
            SetConsumerSymbol(0);
        }
        
        public void EntryConsumerState()
        {
            SetStateValue("NumberConsumers", GetStateValue<int>("NumberConsumers") + 1);
            SetConsumerSymbol(2);
        }
        
        /// <summary>
        /// The digits used here are 0 for a potential consumer, 1 for wants to buy and 2 for a
        /// consumer.
        /// </summary>
        public void SetConsumerSymbol(int symbolID)
        {
            var consumerSymbol = GetStateValue<string>("ConsumerSymbol");
            // Pads with '0' so that position ID-1 exists; for example "01" with ID 4 becomes
            // "0100", and symbol 2 then gives "0102".
            consumerSymbol = (consumerSymbol ?? "").PadRight(Agent.ID, '0');

            var charArray = consumerSymbol.ToCharArray();
            // Only the first character of symbolID is written, so a value of 12 stores '1'.
            charArray[Agent.ID-1] = symbolID.ToString()[0];
            SetStateValue("ConsumerSymbol", new string(charArray));
        }
        
        public void EntryWantsToBuyState()
        {
            SetStateValue("NumberWantsToBuy", GetStateValue<int>("NumberWantsToBuy") + 1);
            SetConsumerSymbol(1);
            
            FireEvent("CreateProductRequest");
            // The agent goes on the tail, so it is served after agents that asked earlier.
            Enqueue(Agent);
        }

        public void RemoveFromQueue(IAgent agent)
        {
            var q = Get<LinkedList<IAgent>>("AgentProductRequestQueue");
            if (q != null)
            {
                q.Remove(agent);
            }
        }
        
        public IAgent Dequeue()
        {
            var q = Get<LinkedList<IAgent>>("AgentProductRequestQueue");
            if (q != null && q.Count > 0)
            {
                var item = q.First.Value;
                q.RemoveFirst();
                return item;
            }
            else
            {
                // A missing or empty list gives null, and SendProductReady then sends nothing.
                return null;
            }
        }
        
        public void Enqueue(IAgent agent)
        {
            var q = Get<LinkedList<IAgent>>("AgentProductRequestQueue");
            if (q == null)
            {
                q = new LinkedList<IAgent>();
                // Stored so that later calls all work on this same list.
                Set("AgentProductRequestQueue", q);
            }
            q.AddLast(agent);
        }
        
        public void SendProductReady()
        {
            var nextProductRequestAgent = Dequeue();
            if (nextProductRequestAgent != null)
            {
                Agent.Send("ProductReady", nextProductRequestAgent, null);
            }
        }

        public IEnumerable<AgentBase> ConsumerAgent => Global.Context.ExecutionContext.AgentsInFreespace("ConsumerAgent");
        
        public IEnumerable<AgentBase> ProductRequestAgent => Global.Context.ExecutionContext.AgentsInFreespace("ProductRequestAgent");
        
    }
}
