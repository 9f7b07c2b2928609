/*
 * Collects the messages perceived in one step and lets the state machine look them up by the
 * runtime type of their content.
 */
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent
{
    public class PerceptionData
    {
        private readonly List<object> data = new List<object>();

        public void Add(CommunicationMessage message)
        {
            data.Add(message);
        }

        public IEnumerable<CommunicationMessage> GetMessages(System.Type type)
        {
            // Compares exact runtime types, so int content matches typeof(int) but not
            // typeof(object). Null content matches only typeof(object).
            return data.OfType<CommunicationMessage>().Where(x => x.Content == null
                ? type == typeof(object)
                : x.Content.GetType() == type);
        }

        private static System.Type GetDeclaredType<TSelf>(TSelf self)
        {
            return typeof(TSelf);
        }
    }
}
