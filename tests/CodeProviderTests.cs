using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CSScriptLibrary;
using SimioAPI;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using Xunit;

namespace TeltaLix.Tests
{
    public class CodeProviderTests
    {
        private static ModelStateMachine Functions(string modelName, string body)
        {
            var json = "{ \"Functions\": [ { \"Name\": \"Twice\", \"ReturnType\": \"int\", \"Arguments\": [ { \"Name\": \"x\", \"Type\": \"int\" } ], \"Body\": \"" + body + "\" } ] }";
            return new ModelStateMachine(new FunctionsModel(modelName, json));
        }

        [Fact]
        public void CompilesTheModelsFunctions()
        {
            Assert.True(Functions("CompilesFunctions", "return 2 * x;").Build());

            var functions = CSScript.CompilingHistory.Last().Value.Result.CompiledAssembly.GetTypes().Single(x => x.Name == "Functions");
            Assert.Equal(typeof(int), functions.GetMethod("Twice").ReturnType);
        }

        [Fact]
        public void ReportsACompileErrorWithItsLineInTheGeneratedFile()
        {
            var machine = Functions("ReportsErrors", "return x +;");
            Assert.False(machine.Build());

            var lines = File.ReadAllLines(CodeProvider.GetCodeFile(new FunctionsModel("ReportsErrors", null)));
            var line = System.Array.FindIndex(lines, x => x.Contains("return x +;")) + 1;
            var error = Assert.Single(machine.ValidationMessages, x => x.Level == ValidationMessageLevel.Error);
            Assert.StartsWith($"({line}, ", error.Message);
        }

        /// <summary>
        /// A model with no objects whose only property holds the functions.
        /// </summary>
        private class FunctionsModel : IModel, IFacility, IIntelligentObjects, IProperties, IProperty
        {
            public FunctionsModel(string name, string functions)
            {
                Name = name;
                Value = functions;
            }

            public string Name { get; }
            string IProperty.Name => "StateMachineFunctions";
            public string Value { get; set; }
            public IProperties Properties => this;
            public IFacility Facility => this;
            public IIntelligentObjects IntelligentObjects => this;

            IEnumerator<IProperty> IEnumerable<IProperty>.GetEnumerator() => new List<IProperty> { this }.GetEnumerator();
            IEnumerator<IIntelligentObject> IEnumerable<IIntelligentObject>.GetEnumerator() => Enumerable.Empty<IIntelligentObject>().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => throw new System.NotSupportedException();
        }
    }
}
