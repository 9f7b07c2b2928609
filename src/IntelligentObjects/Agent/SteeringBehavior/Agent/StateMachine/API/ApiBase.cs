/*
 * Gives scripted agent code a shared way into the running simulation. Most members read through
 * AgentLibraryAddIn.Context: its ExecutionContext supplies simulation time, facility events,
 * facility states, global data and random numbers, and its DesignContext supplies the active
 * project. The static members act on whatever context is current. The instance members keep the
 * agent type and agent given at construction and give subclasses state access and randomness.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using TeltaLix.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API
{
    public abstract class ApiBase
    {
        protected ApiBase(IAgentType agentType, IAgent agent)
        {
            AgentType = agentType;
            Agent = agent;
        }

        public IAgentType AgentType { get; }

        public IAgent Agent { get; }

        public static TimeSpan ExecutedTime => AgentLibraryAddIn.Context.ExecutionContext.ExecutedTime;
        public static DateTime CurrentTime => AgentLibraryAddIn.Context.ExecutionContext.CurrentTime;

        public static void FireEvent(string eventname)
        {
            // The event is looked up by name in the current facility.
            var e = AgentLibraryAddIn.Context.ExecutionContext.CurrentFacility.Events[eventname];
            // When the lookup yields null, nothing is fired and the call simply returns.
            if (e == null) return;
            e.Fire();
        }

        public static void Set(String key, Object value)
        {
            AgentLibraryAddIn.Context.ExecutionContext.GlobalData.Set(key, value);
        }

        public static T Get<T>(String key)
        {
            return AgentLibraryAddIn.Context.ExecutionContext.GlobalData.Get<T>(key);
        }

        public static T Get<T>(String key, T def)
        {
            return AgentLibraryAddIn.Context.ExecutionContext.GlobalData.Get(key, def);
        }

        public static string BasePath
        {
            get
            {
                var project = AgentLibraryAddIn.Context.DesignContext.ActiveProject;
                // The property is found on the runtime type, so any project object that has a
                // FileName property works. The result is null when there is no such property or
                // its value is not a string.
                return project.GetType().GetProperty("FileName")?.GetValue(project, null) as string;
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from non-DEBUG builds.
        /// In DEBUG builds it breaks only when a debugger is attached, so runs without one
        /// continue.
        /// </summary>
        [Conditional("DEBUG")]
        protected static void DebugBreak()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        public SimioAPI.IRandom Random => AgentLibraryAddIn.Context.ExecutionContext.GlobalData.Random;

        public T GetStateValue<T>(string stateName)
        {
            var state = AgentLibraryAddIn.Context.ExecutionContext.CurrentFacility.States[stateName];
            // The boxed state value is unboxed straight to T, so T must match the stored type
            // exactly. For example, a state holding an int must be read as int, not as double.
            return (T)state.GetStateValue();
        }
        
        public void SetStateValue(string stateName, object value)
        {
            var state = AgentLibraryAddIn.Context.ExecutionContext.CurrentFacility.States[stateName];
            state.SetStateValue(value);
        }

        public Dictionary<String, object> GetStates()
        {
            // State names must be unique, because ToDictionary throws ArgumentException on a
            // repeated key. Each value is read once, at the time of the call.
            return AgentLibraryAddIn.Context.ExecutionContext.CurrentFacility
                .States.ToDictionary(state => state.Name, state => state.GetStateValue());
        }
    }
}
