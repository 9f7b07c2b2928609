/*
 * Gives agent code its view of a running simulation: the agents registered so far, the clock and
 * the outermost facility, all read through the wrapped Simio execution context. A live instance
 * collects intelligent objects as they register and disposes all of them when it is disposed. The
 * nested empty variant is used before any run. It lists no agents, keeps the latest configuration
 * instead of forwarding it, and throws from members that need a running simulation. A live
 * instance that takes over passes the kept configuration to its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects;
using TeltaLix.TravelSteeringBehaviors;
using SimioAPI;
using SimioAPI.Extensions;

namespace TeltaLix
{
    public class AgentSimulationExecutionContext : IAgentSimulationExecutionContext, IDisposable
    {
        /// <summary>
        /// Receives every configuration update sent through this context.
        /// </summary>
        private readonly Action<ISteeringBehaviorConfiguration> configurationChanged;
        private readonly ITravelSteeringBehaviorCreationContext simioExecutionContext;

        private readonly List<IntelligentObjectBase> intelligentObjects = new List<IntelligentObjectBase>();

        public AgentSimulationExecutionContext(ITravelSteeringBehaviorCreationContext executionContext,
            Action<ISteeringBehaviorConfiguration> configurationChanged)
        {
            this.simioExecutionContext = executionContext;
            this.configurationChanged = configurationChanged;
        }

        public IEnumerable<AgentBase> AgentsInFreespace()
        {
            return AgentsInFreespace(null);
        }

        public IEnumerable<AgentBase> AgentsInFreespace(string elementTypeName)
        {
            // A null or empty type name means no filter. The query is deferred, so each
            // enumeration sees the objects registered at that moment.
            foreach (var x in intelligentObjects.OfType<AgentBase>().Where(x => string.IsNullOrEmpty(elementTypeName) || x.ElementTypeName == elementTypeName))
            {
                yield return x;
            }
        }

        public void RegisterIntelligentObject(IntelligentObjectBase intelligentObject)
        {
            intelligentObjects.Add(intelligentObject);
        }

        public void UpdateConfiguration(ISteeringBehaviorConfiguration configuration)
        {
            configurationChanged(configuration);
        }

        public void UpdateConfiguration(IAgentSimulationExecutionContext agentSimulationExecutionContext)
        {
            // Only the empty variant holds a configuration to carry over; any other predecessor is
            // ignored.
            if (agentSimulationExecutionContext is EmptyAgentSimulationExecutionContext)
            {
                configurationChanged(
                    ((EmptyAgentSimulationExecutionContext)agentSimulationExecutionContext).CurrentConfiguration);
            }
        }

        public IExecutionInformation ExecutionInformation => simioExecutionContext.ExecutionInformation;

        public static IAgentSimulationExecutionContext Empty()
        {
            return new EmptyAgentSimulationExecutionContext();
        }

        public bool IsEmpty => false;

        public DateTime CurrentTime => simioExecutionContext.CurrentTime();

        /// <summary>
        /// Calendar.TimeNow is read as hours, so 1.5 becomes 1 h 30 min.
        /// </summary>
        public TimeSpan ExecutedTime => TimeSpan.FromHours(simioExecutionContext.Calendar.TimeNow);

        /// <summary>
        /// Null when the host's global data is not a GlobalDataBase.
        /// </summary>
        public GlobalDataBase GlobalData => simioExecutionContext.GlobalData as GlobalDataBase;

        public IIntelligentObjectRuntimeData CurrentFacility
        {
            get
            {
                var ioItem = simioExecutionContext.EntityData.CurrentFacility;

                // Climbs to the outermost facility. For example, an entity in facility A, where A
                // sits inside B, returns B.
                while (ioItem.CurrentFacility != null)
                {
                    ioItem = ioItem.CurrentFacility;
                }

                return ioItem;
            }
        }

        public void Dispose()
        {
            foreach (var intelligentObject in this.intelligentObjects)
            {
                intelligentObject.Dispose();
            }
        }

        private class EmptyAgentSimulationExecutionContext : IAgentSimulationExecutionContext, IDisposable
        {
            public IEnumerable<AgentBase> AgentsInFreespace()
            {
                return new List<AgentBase>();
            }

            public IEnumerable<AgentBase> AgentsInFreespace(string elementTypeName)
            {
                return new List<AgentBase>();
            }

            public void RegisterIntelligentObject(IntelligentObjectBase intelligentObject)
            {
                throw new NotSupportedException();
            }

            public ISteeringBehaviorConfiguration CurrentConfiguration { get; private set; }

            public void UpdateConfiguration(ISteeringBehaviorConfiguration configuration)
            {
                // Only the last configuration is kept; it is handed on when a live context
                // replaces this one.
                CurrentConfiguration = configuration;
            }

            public void UpdateConfiguration(IAgentSimulationExecutionContext agentSimulationExecutionContext)
            {
                // Lets one empty context take over another's configuration; anything else leaves
                // it unchanged.
                if (agentSimulationExecutionContext is EmptyAgentSimulationExecutionContext)
                {
                    this.CurrentConfiguration =
                        ((EmptyAgentSimulationExecutionContext)agentSimulationExecutionContext).CurrentConfiguration;
                }
            }

            public bool IsEmpty => true;

            public GlobalDataBase GlobalData => throw new NotSupportedException();

            public IExecutionInformation ExecutionInformation => throw new NotSupportedException();

            /// <summary>
            /// Minimum values signal that no simulation time exists yet.
            /// </summary>
            public DateTime CurrentTime => DateTime.MinValue;
            public TimeSpan ExecutedTime => TimeSpan.MinValue;

            public IIntelligentObjectRuntimeData CurrentFacility => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}
