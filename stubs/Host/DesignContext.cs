// Stand-in for the simulation host: the design context with the project and models read from a model file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SimioAPI;
using SimioAPI.Extensions;
using SimioTypes;

namespace HostStandIn
{
    public class DesignContext : IDesignContext
    {
        private DesignContext(Project project, Assembly addInAssembly)
        {
            Project = project;
            AddInAssembly = addInAssembly;
            Behaviors = PlugIns.Find<ITravelSteeringBehaviorDefinition>(addInAssembly);
            StepDefinitions = PlugIns.Find<IStepDefinition>(addInAssembly);
            ActiveModel = project.Models.FirstOrDefault();
        }

        /// <summary>
        /// Reads the model file; the add-in assembly is where the host finds the plug-in's definitions.
        /// </summary>
        public static DesignContext Load(string modelFile, Assembly addInAssembly)
        {
            var file = JsonConvert.DeserializeObject<ProjectFile>(File.ReadAllText(modelFile));
            return new DesignContext(new Project(Path.GetFullPath(modelFile), file.Models.Select(x => new Model(x))), addInAssembly);
        }

        public Assembly AddInAssembly { get; }

        /// <summary>The plug-in's definitions, made once when the plug-in is loaded.</summary>
        public List<ITravelSteeringBehaviorDefinition> Behaviors { get; }

        public List<IStepDefinition> StepDefinitions { get; }

        public Project Project { get; }

        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>The run of the last Run; null before.</summary>
        public ModelRun LastRun { get; private set; }

        public Model ActiveModel { get; set; }

        IModel IDesignContext.ActiveModel => ActiveModel;

        public IProject ActiveProject => Project;

        public object ActiveModelGraphics => ActiveModel?.Graphics;

        public void ExecuteUICommand(string command, object commandValue)
        {
            // Only Run is carried out here, and any other command is just logged, while the host
            // carries out its UI commands.
            if (command == "Run")
            {
                Run();
            }
            else
            {
                Log.WriteLine($"command {command} ignored");
            }
        }

        /// <summary>
        /// Runs the active model for its run length, as the host's Run button does.
        /// </summary>
        public ModelRun Run()
        {
            LastRun = new ModelRun(this, ActiveModel);
            LastRun.Run();
            return LastRun;
        }
    }

    public class Project : IProject, IModels
    {
        public Project(string fileName, IEnumerable<Model> models)
        {
            FileName = fileName;
            Models = models.ToList();
        }

        public string FileName { get; }

        public List<Model> Models { get; }

        public IEnumerator<IModel> GetEnumerator() => Models.Cast<IModel>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Model : IModel, IFacility, IIntelligentObjects
    {
        public Model(ModelFile file)
        {
            File = file;
            Properties = new PropertyList(file.Properties);
            Objects = file.Objects.Select(x => new FacilityObject(x)).ToList();
            Graphics = new ModelGraphics(file.Walls);
        }

        public ModelFile File { get; }

        public string Name => File.Name;

        public IProperties Properties { get; }

        public IFacility Facility => this;

        public IIntelligentObjects IntelligentObjects => this;

        public List<FacilityObject> Objects { get; }

        public ModelGraphics Graphics { get; }

        public IEnumerator<IIntelligentObject> GetEnumerator() => Objects.Cast<IIntelligentObject>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FacilityObject : IIntelligentObject
    {
        public FacilityObject(ObjectFile file)
        {
            File = file;
            ObjectName = file.Name;
            TypeName = file.Type;
            Location = new FacilityLocation(file.Location[0], file.Location[1], file.Location[2]);
            Size = new FacilitySize(file.Size[0], file.Size[1], file.Size[2]);
            Properties = new PropertyList(file.Properties);
        }

        public ObjectFile File { get; }
        public string ObjectName { get; }
        public string TypeName { get; }
        public FacilityLocation Location { get; set; }
        public FacilitySize Size { get; set; }
        public IProperties Properties { get; }
    }

    public class PropertyList : List<IProperty>, IProperties
    {
        public PropertyList(Dictionary<string, string> values)
        {
            AddRange(values.Select(x => new Property { Name = x.Key, Value = x.Value }));
        }

        public string this[string name] => this.FirstOrDefault(x => x.Name == name)?.Value;
    }

    public class Property : IProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The model's drawings: its walls as polylines.
    /// </summary>
    public class ModelGraphics
    {
        public ModelGraphics(IEnumerable<WallFile> walls)
        {
            Polylines = walls.Select(x => new Polyline(x)).ToList();
        }

        public IList<Polyline> Polylines { get; }
    }

    public class Polyline
    {
        public Polyline(WallFile wall)
        {
            var points = wall.Points.Select(p => new Vector3(p[0], 0, p[1])).ToList();
            Segments = points.Zip(points.Skip(1), (a, b) => new PolylineSegment { Start = a, End = b }).ToList();
            BoundingBox = new AxisAlignedBox(
                new Vector3(points.Min(p => p.x), 0, points.Min(p => p.z)),
                new Vector3(points.Max(p => p.x), wall.Height, points.Max(p => p.z)));
        }

        public AxisAlignedBox BoundingBox { get; }

        public List<PolylineSegment> Segments { get; }

        public override string ToString() => "polyline";
    }

    public class PolylineSegment
    {
        public Vector3 Start;
        public Vector3 End;
    }
}
