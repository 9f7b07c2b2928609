// Stand-in for the simulation host: the plain JSON model file it reads (format in the README).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HostStandIn
{
    public class ProjectFile
    {
        public List<ModelFile> Models { get; set; } = new List<ModelFile>();
    }

    public class ModelFile
    {
        public string Name { get; set; }
        /// <summary>Hours.</summary>
        public double RunLength { get; set; } = 1;
        public int Seed { get; set; } = 1;
        public DateTime RunStart { get; set; } = new DateTime(2020, 1, 1);
        [JsonProperty(ItemConverterType = typeof(LinesConverter))]
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, JToken> States { get; set; } = new Dictionary<string, JToken>();
        public List<string> Events { get; set; } = new List<string>();
        public List<WallFile> Walls { get; set; } = new List<WallFile>();
        public List<ObjectFile> Objects { get; set; } = new List<ObjectFile>();
        public List<EntityFile> Entities { get; set; } = new List<EntityFile>();
        public List<StepFile> Steps { get; set; } = new List<StepFile>();
    }

    public class WallFile
    {
        /// <summary>Corner points as [x, z].</summary>
        public List<double[]> Points { get; set; } = new List<double[]>();
        public double Height { get; set; } = 2;
    }

    public class ObjectFile
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public double[] Location { get; set; } = { 0, 0, 0 };
        /// <summary>Length (along X), width (along Z), height.</summary>
        public double[] Size { get; set; } = { 1, 1, 1 };
        [JsonProperty(ItemConverterType = typeof(LinesConverter))]
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class EntityFile
    {
        public string Type { get; set; }
        public int Count { get; set; } = 1;
        /// <summary>Name of the travel steering behaviour definition.</summary>
        public string Behavior { get; set; }
        /// <summary>Hours after the run's start at which the entities start to travel.</summary>
        public double StartTime { get; set; }
        public double[] Location { get; set; } = { 0, 0, 0 };
        public double[] Direction { get; set; } = { 1, 0, 0 };
        /// <summary>Desired speed in metres per hour.</summary>
        public double Speed { get; set; } = 3600;
        [JsonProperty(ItemConverterType = typeof(LinesConverter))]
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, JToken> States { get; set; } = new Dictionary<string, JToken>();
    }

    public class StepFile
    {
        public string Step { get; set; }
        /// <summary>Hours after the run's start.</summary>
        public double Time { get; set; }
        /// <summary>The object or entity the process runs for.</summary>
        public string Object { get; set; }
    }

    /// <summary>
    /// A property value is a text, or an array of lines that are joined into one text.
    /// </summary>
    public class LinesConverter : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Array ? string.Join("\n", token.Values<string>()) : (string)token;
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer) => writer.WriteValue(value);
    }
}
