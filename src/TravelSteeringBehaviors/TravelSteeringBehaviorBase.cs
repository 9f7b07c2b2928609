/*
 * Common steering step: on the first Steer call it finds the agent for the travelling entity, or
 * makes one, and then hands every step to that agent.
 */
using System;
using System.Linq;
using TeltaLix.IntelligentObjects;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix.TravelSteeringBehaviors
{
    public abstract class TravelSteeringBehaviorBase
    {
        private AgentBase _agent;
        public abstract Type TravelSteeringType { get; }

        protected TravelSteeringBehaviorBase()
        {
        }

        /// <summary>
        /// The first behaviour created in a run hands its property readers to the run's data.
        /// </summary>
        protected TravelSteeringBehaviorBase(IPropertyReaders properties, GlobalDataBase globalData)
        {
            if (globalData.SteeringBehaviorProperties == null)
            {
                globalData.SteeringBehaviorProperties = properties;
            }
        }
        
        public virtual void Steer(ITravelSteeringBehaviorContext context)
        {
            // The agent is matched by hierarchical display name among agents in free space. The
            // result is cached in _agent, so the lookup only happens on the first call.
            if (_agent == null)
            {
                _agent = AgentLibraryAddIn.Context.ExecutionContext.AgentsInFreespace().FirstOrDefault(x => x.HierarchicalDisplayName == context.EntityData.HierarchicalDisplayName);
            }

            if (_agent == null)
            {
                // No existing agent matched, so one is built from the entity data with the
                // subclass's steering type.
                _agent = new AgentBase(context.EntityData, TravelSteeringType);
            }
            
            _agent.DoSteer(context);
        }

        public virtual void OnTravelCancelling(IExecutionContext context)
        {
        }

        public virtual void OnTravelSuspended()
        {
        }

        public virtual void OnTravelResumed()
        {
        }
    }
}
