/*
 * Defines the disposable context an agent simulation runs in. It lists agents in free space,
 * optionally only those of a given element type name, and accepts intelligent-object registrations
 * and configuration updates, either from a steering configuration or from another context. It also
 * exposes global data, execution information, the current and executed time and the current
 * facility, and it declares the model-changed event delegate.
 */
using TeltaLix.IntelligentObjects;
using TeltaLix.TravelSteeringBehaviors;
using SimioAPI;
using System;
using System.Collections.Generic;

namespace TeltaLix
{
    public interface IAgentSimulationExecutionContext : IDisposable
    {
        IEnumerable<AgentBase> AgentsInFreespace();
        IEnumerable<AgentBase> AgentsInFreespace(string elementTypeName);
        void RegisterIntelligentObject(IntelligentObjectBase intelligentObject);
        void UpdateConfiguration(ISteeringBehaviorConfiguration configuration);
        void UpdateConfiguration(IAgentSimulationExecutionContext agentSimulationExecutionContext);

        bool IsEmpty { get; }
        GlobalDataBase GlobalData { get; }
        IExecutionInformation ExecutionInformation { get; }
        DateTime CurrentTime { get; }
        TimeSpan ExecutedTime { get; }
        IIntelligentObjectRuntimeData CurrentFacility { get; }
    }

    public delegate void ModelChangedEventHandler(object sender, ModelChangedEventArgs e);
}
