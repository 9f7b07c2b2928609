/*
 * Reads a model's user functions and compile settings from JSON stored in one model property. Load
 * deserializes the text into the private StoredFunctionList shape, copies its settings onto a new
 * list and adds its functions. The nested Function and Argument classes are the JSON targets and
 * are exposed only through IFunction and IArgument.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimioAPI;
using TeltaLix.Extensions;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script
{
    /// <summary>
    /// The user functions of a model and how to compile them, stored as JSON in the model's
    /// property "StateMachineFunctions".
    /// </summary>
    public class FunctionList : List<IFunction>, ICodeProviderConfig
    {
        public const string PropertyName = "StateMachineFunctions";

        public bool DebugBuild { get; private set; }

        public string ReferencedAssemblies { get; private set; } = string.Empty;

        public string Usings { get; private set; } = string.Empty;

        /// <summary>
        /// A model without the property has no functions.
        /// </summary>
        public static FunctionList Load(IModel model)
        {
            var result = new FunctionList();
            var json = model.ReadProperty(PropertyName);
            // Null, empty or whitespace text yields an empty list with DebugBuild false and empty
            // strings.
            if (string.IsNullOrWhiteSpace(json))
            {
                return result;
            }

            // Text that is not valid JSON makes Json.NET throw here rather than yield an empty
            // list.
            var stored = JsonConvert.DeserializeObject<StoredFunctionList>(json);
            result.DebugBuild = stored.DebugBuild;
            // Keys missing from the JSON deserialize to null and become empty strings, so readers
            // of ICodeProviderConfig never get null from these two settings.
            result.ReferencedAssemblies = stored.ReferencedAssemblies ?? string.Empty;
            result.Usings = stored.Usings ?? string.Empty;
            result.AddRange(stored.Functions ?? Enumerable.Empty<Function>());
            return result;
        }

        private class StoredFunctionList
        {
            public bool DebugBuild { get; set; }
            public string ReferencedAssemblies { get; set; }
            public string Usings { get; set; }
            public List<Function> Functions { get; set; }
        }

        private class Function : IFunction
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Body { get; set; }
            public string ReturnType { get; set; }
            /// <summary>
            /// A function whose JSON has no "Arguments" key keeps this empty list.
            /// </summary>
            public List<Argument> Arguments { get; set; } = new List<Argument>();
            public bool Ignore { get; set; }

            /// <summary>
            /// The explicit implementation lets Json.NET fill the concrete List&lt;Argument&gt;
            /// while the interface hands it out as IEnumerable&lt;IArgument&gt;.
            /// </summary>
            IEnumerable<IArgument> IFunction.Arguments => Arguments;
        }

        private class Argument : IArgument
        {
            public string Name { get; set; }
            public string Type { get; set; }
        }
    }
}
