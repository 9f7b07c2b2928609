/*
 * Base for agent actions, with Reset defaulting to true and a shared Empty action that only stops
 * movement. Empty is created when first read and then reused.
 */
using SimioAPI;


namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.Actions
{
    public abstract class SimioAgentAction : ISimioAgentAction
    {
        private static ISimioAgentAction emptyAction;

        public abstract void Execute(ISteering steering, AgentBase agent);

        public virtual bool Reset { get => true; }

        public static ISimioAgentAction Empty
        {
            get
            {
                if(emptyAction == null)
                {
                    emptyAction = new GenericAction((steering, agent) => steering.DoNotMove() );
                }

                return emptyAction;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // IsEmpty compares by reference against the cached field. Before Empty has been
                // read once, that field is null, so IsEmpty is false for every action.
                return this == emptyAction;
            }
        }
    }
}
