/*
 * Wraps one model function definition: ValidateBeforeBuild records an error when its name is not a
 * legal C# identifier, and Build copies its name, body, return type and arguments into a
 * CodeProvider Function builder.
 */
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Linq;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine {
    public class ModelFunction {
        private readonly IFunction function;
        private readonly CodeProvider codeProvider;
        private readonly List<ValidationMessage> validationResult = new List<ValidationMessage>();

        public ModelFunction(IFunction function, CodeProvider codeProvider) {
            this.function = function;
            this.codeProvider = codeProvider;
        }

        public bool ValidateBeforeBuild() {
            var provider = new CSharpCodeProvider();
            // The name becomes both a method name and a delegate field name in generated code.
            if (!provider.IsValidIdentifier(function.Name)) {
                validationResult.Add(new ValidationMessage(function.Name, "'" + function.Name + "' is not a valid identifier.", ValidationMessageLevel.Error));
            }

            return validationResult.All(x => x.Level != ValidationMessageLevel.Error);
        }

        public bool Build(bool validateOnly) {
            // Leaving the using block disposes the builder, which generates its Code; the method
            // returns true in every case.
            using (var function = codeProvider.AddFunction(this.function.Name)) {
                function.SetBody(this.function.Body);
                function.SetReturnType(this.function.ReturnType);
                foreach (var argument in this.function.Arguments) {
                    function.AddArgument(argument.Name, argument.Type);
                }
            }

            return true;
        }

        public IReadOnlyCollection<ValidationMessage> ValidationResult => validationResult.AsReadOnly();
    }
}
