// Stand-in for the simulation host: one run of a model. A calendar of events in hours, entities that
// move along the movement last set until it is finished, the plug-in's behaviours and steps called
// as the model file says, and a log line for every movement change, state value, event, step and error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimioAPI;
using SimioAPI.Extensions;

namespace HostStandIn
{
    public class ModelRun : ICalendar, IExecutionInformation
    {
        private readonly DesignContext design;
        private readonly SortedSet<Tuple<double, long, Action>> calendar = new SortedSet<Tuple<double, long, Action>>();
        private readonly Dictionary<object, object> definitionData = new Dictionary<object, object>();
        private long sequence;

        public ModelRun(DesignContext design, Model model)
        {
            this.design = design;
            File = model.File;
            RunStartTime = File.RunStart;
            Random = new HostRandom(File.Seed);

            ModelObject = new RuntimeObject(this, model.Name, new FacilityLocation(), null, new PropertyReaders(this, new PropertyDefinition[0], File.Properties), File.States, File.Events);
            Objects = model.Objects.Select(x => new RuntimeObject(this, x.ObjectName, x.Location, ModelObject, new PropertyReaders(this, new PropertyDefinition[0], x.File.Properties), new Dictionary<string, Newtonsoft.Json.Linq.JToken>(), new string[0])).ToList();
            foreach (var group in File.Entities.GroupBy(x => x.Type))
            {
                var number = 0;
                foreach (var entityFile in group)
                {
                    for (var i = 0; i < entityFile.Count; i++)
                    {
                        Entities.Add(new Entity(this, $"{group.Key}.{++number}", entityFile, ModelObject));
                    }
                }
            }
        }

        public ModelFile File { get; }

        public DateTime RunStartTime { get; }

        public double TimeNow { get; private set; }

        public HostRandom Random { get; }

        public RuntimeObject ModelObject { get; }

        public List<RuntimeObject> Objects { get; }

        public List<Entity> Entities { get; } = new List<Entity>();

        public List<ITravelSteeringBehaviorDefinition> Behaviors => design.Behaviors;

        public List<IStepDefinition> StepDefinitions => design.StepDefinitions;

        public GlobalDataStore ModelGlobalData { get; } = new GlobalDataStore();

        public List<string> Errors { get; } = new List<string>();

        public void ScheduleEvent(double time, object data, Action<object> action)
        {
            calendar.Add(Tuple.Create(Math.Max(time, TimeNow), sequence++, (Action)(() => action(data))));
        }

        public void ReportError(string message)
        {
            Errors.Add(message);
            Log("error", message);
        }

        public void Log(string kind, string text)
        {
            design.Log.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.0000} {1} {2}", TimeNow, kind, text));
        }

        public void Run()
        {
            foreach (var entity in Entities)
            {
                ScheduleEvent(entity.File.StartTime, null, _ => StartTravel(entity));
            }

            foreach (var step in File.Steps)
            {
                ScheduleEvent(step.Time, null, _ => RunStep(step));
            }

            while (calendar.Count > 0 && calendar.Min.Item1 <= File.RunLength)
            {
                var next = calendar.Min;
                calendar.Remove(next);
                TimeNow = next.Item1;
                next.Item3();
            }

            TimeNow = File.RunLength;
            Log("end", File.Name);
        }

        /// <summary>
        /// Creates the entity's behaviour with the properties its definition defines, then lets it steer.
        /// </summary>
        private void StartTravel(Entity entity)
        {
            var definition = Behaviors.FirstOrDefault(x => x.Name == entity.File.Behavior);
            if (definition == null)
            {
                ReportError($"Unknown travel steering behavior '{entity.File.Behavior}' for {entity}.");
                return;
            }

            var schema = new PropertyDefinitions();
            definition.DefineSchema(schema);
            var properties = new PropertyReaders(this, schema, entity.File.Properties);
            entity.Properties = properties;
            var behavior = definition.CreateTravelSteeringBehavior(properties, new CreationContext(this, entity, definition));
            if (behavior == null)
            {
                ReportError($"Travel steering behavior '{definition.Name}' created no behavior for {entity}.");
                return;
            }

            behavior.Steer(new SteeringContext(this, entity));
        }

        private void RunStep(StepFile stepFile)
        {
            var definition = StepDefinitions.Single(x => x.Name == stepFile.Step);
            var schema = new PropertyDefinitions();
            definition.DefineSchema(schema);
            var step = definition.CreateStep(new PropertyReaders(this, schema, new Dictionary<string, string>()));
            var associated = Entities.Cast<RuntimeObject>().Concat(Objects).Single(x => x.HierarchicalDisplayName == stepFile.Object);
            var exit = step.Execute(new StepContext(this, associated));
            Log("step", $"{definition.Name} {associated} -> {exit}");
        }

        private class CreationContext : ITravelSteeringBehaviorCreationContext
        {
            private readonly ModelRun run;
            private readonly object definition;

            public CreationContext(ModelRun run, Entity entity, object definition)
            {
                this.run = run;
                this.definition = definition;
                EntityData = entity;
            }

            public IEntityRuntimeData EntityData { get; }
            public IModelGlobalData ModelGlobalData => run.ModelGlobalData;
            public IRandom Random => run.Random;
            public ICalendar Calendar => run;
            public IExecutionInformation ExecutionInformation => run;

            public object GlobalData
            {
                get => run.definitionData.TryGetValue(definition, out var data) ? data : null;
                set => run.definitionData[definition] = value;
            }
        }

        private class SteeringContext : ITravelSteeringBehaviorContext
        {
            private readonly ModelRun run;
            private readonly Entity entity;

            public SteeringContext(ModelRun run, Entity entity)
            {
                this.run = run;
                this.entity = entity;
            }

            public IEntityRuntimeData EntityData => entity;
            public ICalendar Calendar => run;
            public IExecutionInformation ExecutionInformation => run;

            public void SetPreferredMovement(TravelSteeringMovement movement) => entity.SetMovement(movement);

            public void MovementFinished() => entity.FinishMovement();
        }

        private class StepContext : IStepExecutionContext
        {
            private readonly ModelRun run;

            public StepContext(ModelRun run, IElementData associatedObject)
            {
                this.run = run;
                AssociatedObject = associatedObject;
            }

            public IElementData AssociatedObject { get; }
            public ICalendar Calendar => run;
            public IExecutionInformation ExecutionInformation => run;
        }
    }

    public class Entity : RuntimeObject, IEntityRuntimeData
    {
        private double movedSince;

        public Entity(ModelRun run, string name, EntityFile file, RuntimeObject model)
            : base(run, name, new FacilityLocation(file.Location[0], file.Location[1], file.Location[2]), model, null, file.States, new string[0])
        {
            File = file;
            DesiredVelocity = file.Speed;
            Velocity = file.Speed;
            UnitDirection = Normalize(new FacilityDirection(file.Direction[0], file.Direction[1], file.Direction[2]));
        }

        public EntityFile File { get; }

        public override FacilityLocation Location
        {
            get
            {
                var distance = Velocity * (Run.TimeNow - movedSince);
                return new FacilityLocation(StartLocation.X + UnitDirection.dX * distance, StartLocation.Y + UnitDirection.dY * distance, StartLocation.Z + UnitDirection.dZ * distance);
            }
        }

        public FacilityDirection UnitDirection { get; private set; }

        public double Velocity { get; private set; }

        public double DesiredVelocity { get; }

        /// <summary>
        /// From now on the entity moves with the given velocity; a zero direction keeps the old one.
        /// </summary>
        public void SetMovement(TravelSteeringMovement movement)
        {
            StartLocation = Location;
            movedSince = Run.TimeNow;
            var direction = Normalize(movement.Direction);
            if (!double.IsNaN(direction.dX))
            {
                UnitDirection = direction;
            }

            Velocity = movement.Velocity;
            LogMovement("move");
        }

        public void FinishMovement()
        {
            StartLocation = Location;
            movedSince = Run.TimeNow;
            Velocity = 0;
            LogMovement("finished");
        }

        private void LogMovement(string kind)
        {
            Run.Log(kind, string.Format(CultureInfo.InvariantCulture, "{0} x={1:0.000} z={2:0.000} velocity={3:0.###}", HierarchicalDisplayName, StartLocation.X, StartLocation.Z, Velocity));
        }

        private static FacilityDirection Normalize(FacilityDirection d)
        {
            var length = Math.Sqrt(d.dX * d.dX + d.dY * d.dY + d.dZ * d.dZ);
            return new FacilityDirection(d.dX / length, d.dY / length, d.dZ / length);
        }
    }

    public class HostRandom : IRandom
    {
        private readonly Random random;

        public HostRandom(int seed)
        {
            random = new Random(seed);
        }

        public double GetUniform(double min, double max) => min + random.NextDouble() * (max - min);
    }

    public class GlobalDataStore : IModelGlobalData
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public object GetData(string key) => data.TryGetValue(key, out var value) ? value : null;

        public void SetData(string key, object value) => data[key] = value;
    }
}
