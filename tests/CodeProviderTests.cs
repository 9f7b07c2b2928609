using System.IO;
using System.Linq;
using CSScriptLibrary;
using HostStandIn;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using Xunit;

namespace TeltaLix.Tests
{
    public class CodeProviderTests
    {
        private static ModelStateMachine Functions(string modelName, string body)
        {
            // The body is spliced into the JSON without escaping, so a body holding a quote or
            // backslash would break the JSON.
            var json = "{ \"Functions\": [ { \"Name\": \"Twice\", \"ReturnType\": \"int\", \"Arguments\": [ { \"Name\": \"x\", \"Type\": \"int\" } ], \"Body\": \"" + body + "\" } ] }";
            return new ModelStateMachine(FunctionsModel(modelName, json));
        }

        [Fact]
        public void CompilesTheModelsFunctions()
        {
            Assert.True(Functions("CompilesFunctions", "return 2 * x;").Build());

            // The newest CS-Script compile result holds the assembly that Build just produced.
            var functions = CSScript.CompilingHistory.Last().Value.Result.CompiledAssembly.GetTypes().Single(x => x.Name == "Functions");
            Assert.Equal(typeof(int), functions.GetMethod("Twice").ReturnType);
        }

        [Fact]
        public void ReportsACompileErrorWithItsLineInTheGeneratedFile()
        {
            var machine = Functions("ReportsErrors", "return x +;");
            Assert.False(machine.Build());

            // The code file is located by model name alone, so null functions are enough. The
            // error message must start with "(n, ", where n is the 1-based line of the faulty body
            // in that file.
            var lines = File.ReadAllLines(CodeProvider.GetCodeFile(FunctionsModel("ReportsErrors", null)));
            var line = System.Array.FindIndex(lines, x => x.Contains("return x +;")) + 1;
            var error = Assert.Single(machine.ValidationMessages, x => x.Level == ValidationMessageLevel.Error);
            Assert.StartsWith($"({line}, ", error.Message);
        }

        /// <summary>
        /// A model of the host stand-in with no objects whose only property holds the functions.
        /// </summary>
        private static Model FunctionsModel(string name, string functions)
        {
            return new Model(new ModelFile { Name = name, Properties = { ["StateMachineFunctions"] = functions } });
        }
    }
}
