// Stand-in for the simulation host: run-time data of the model, its objects and entities, with their
// states and events; every state value set and event fired is written to the run's log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using SimioAPI;

namespace HostStandIn
{
    public class RuntimeObject : IIntelligentObjectRuntimeData
    {
        public RuntimeObject(ModelRun run, string name, FacilityLocation location, RuntimeObject currentFacility, IPropertyReaders properties,
            Dictionary<string, JToken> states, IEnumerable<string> events)
        {
            Run = run;
            HierarchicalDisplayName = name;
            StartLocation = location;
            CurrentFacility = currentFacility;
            Properties = properties;
            States = new StateList(states.Select(x => CreateState(x.Key, x.Value)));
            Events = new EventList(this, events);
        }

        public ModelRun Run { get; }

        public string HierarchicalDisplayName { get; }

        protected FacilityLocation StartLocation { get; set; }

        public virtual FacilityLocation Location => StartLocation;

        public IIntelligentObjectRuntimeData CurrentFacility { get; }

        public IPropertyReaders Properties { get; set; }

        public IStates States { get; }

        public IEvents Events { get; }

        /// <summary>
        /// A number gives a real state, true or false a boolean real state, a text a string state,
        /// {"DateTime": "..."} a date-time state.
        /// </summary>
        private IState CreateState(string name, JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Boolean:
                    return new RealState(this, name, (double)value, (bool)value);
                case JTokenType.String:
                    return new StringState(this, name, (string)value);
                case JTokenType.Object:
                    return new DateTimeState(this, name, value.Value<DateTime>("DateTime"));
                default:
                    return new RealState(this, name, (double)value);
            }
        }

        public void LogStateValue(string name, object value)
        {
            var text = value is DateTime time ? time.ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture);
            Run.Log("state", $"{HierarchicalDisplayName}.{name} = {text}");
        }

        public override string ToString() => HierarchicalDisplayName;
    }

    public class StateList : IStates
    {
        private readonly List<IState> states;

        public StateList(IEnumerable<IState> states)
        {
            this.states = states.ToList();
        }

        public IState this[string name] => states.FirstOrDefault(x => x.Name == name);

        public IEnumerator<IState> GetEnumerator() => states.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class State<T>
    {
        private readonly RuntimeObject owner;
        private T value;

        public State(RuntimeObject owner, string name, T value)
        {
            this.owner = owner;
            Name = name;
            this.value = value;
        }

        public string Name { get; }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                owner.LogStateValue(Name, value);
            }
        }
    }

    public class RealState : State<double>, IRealState
    {
        // The add-in reads a real state's initial value through these two fields by reflection.
        private readonly InitialValue cd73d719f58c8196a32e78890d2d21de8;

        /// <summary>
        /// The initial value's type tells the add-in what the state holds: a double, or a bool for a
        /// boolean state.
        /// </summary>
        public RealState(RuntimeObject owner, string name, double value, object initialValue = null) : base(owner, name, value)
        {
            cd73d719f58c8196a32e78890d2d21de8 = new InitialValue(initialValue ?? value);
        }

        private class InitialValue
        {
            private readonly object c1060b4a0a1e119a8d7d868b76fd4b328;

            public InitialValue(object value)
            {
                c1060b4a0a1e119a8d7d868b76fd4b328 = value;
            }
        }
    }

    public class StringState : State<string>, IStringState
    {
        public StringState(RuntimeObject owner, string name, string value) : base(owner, name, value)
        {
        }
    }

    public class DateTimeState : State<DateTime>, IDateTimeState
    {
        public DateTimeState(RuntimeObject owner, string name, DateTime value) : base(owner, name, value)
        {
        }
    }

    public class EventList : IEvents
    {
        private readonly Dictionary<string, Event> events;

        public EventList(RuntimeObject owner, IEnumerable<string> names)
        {
            events = names.ToDictionary(x => x, x => new Event(owner, x));
        }

        public IEvent this[string name] => events.TryGetValue(name, out var e) ? e : null;
    }

    public class Event : IEvent
    {
        private readonly RuntimeObject owner;
        private readonly string name;

        public Event(RuntimeObject owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        /// <summary>
        /// Fire only writes a log line here; in Simio, firing an event also wakes processes waiting
        /// on it.
        /// </summary>
        public void Fire() => owner.Run.Log("event", $"{owner.HierarchicalDisplayName}.{name}");
    }
}
