/*
 * Turns agent-type state machines and user functions into one C# source text, compiles it at run
 * time through CS-Script, and then hands out instances of the compiled agent classes and delegates
 * to their generated methods. Callers register agent types and config, add AgentTypeClass and
 * Function builders, then call Build; GenerateCode joins the usings, every agent class and a
 * shared Functions class, and compiler errors and warnings land in ValidationResult. Generated
 * methods are named from a Guid and an action name by GenerateMethodName, and the same scheme is
 * used to find them again after Build.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CSScriptLibrary;
using Microsoft.CSharp;
using NLog;
using TeltaLix.Extensions;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.Script.AgentType;
using csscript;

namespace TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine {
    /// <summary>
    /// State here is consumed by Build: the two builder lists feed GenerateCode, _config and
    /// _agentTypes must be set beforehand, and asmHelper stays null until a compile succeeds, which
    /// every lookup method checks.
    /// </summary>
    public class CodeProvider {
        private static readonly Logger logger;
        /// <summary>
        /// Messages accumulate over every Build call and are never cleared here, so an Error from
        /// an earlier build still makes a later Build return false.
        /// </summary>
        private readonly List<ValidationMessage> validationResult = new List<ValidationMessage>();
        /// <summary>
        /// Each entry contributes one generated class to GenerateCode; Clear empties it.
        /// </summary>
        private readonly List<AgentTypeClass> agentTypeClassList = new List<AgentTypeClass>();
        /// <summary>
        /// Shared with every AgentTypeClass created here, so each agent class gets a delegate field
        /// for every function and the Functions class gets every function's code.
        /// </summary>
        private readonly List<Function> functionList = new List<Function>();
        private readonly SimioAPI.IModel model;
        private ICodeProviderConfig _config;
        private List<IAgentType> _agentTypes;
        /// <summary>
        /// Wraps the compiled assembly; null until CompileCode succeeds, and left unchanged when
        /// compilation throws.
        /// </summary>
        private AsmHelper asmHelper;

        /// <summary>
        /// Runs once per process before any instance exists, so the CS-Script engine settings are
        /// global for all providers.
        /// </summary>
        static CodeProvider() {
            logger = LogManager.GetCurrentClassLogger();
            ConfigCSScript();
        }

        public CodeProvider(SimioAPI.IModel model) {
            this.model = model;
        }

        public void Config(ICodeProviderConfig config) {
            _config = config;
            // EvaluatorConfig is static, so the last Config call decides debug builds for every
            // provider in the process.
            CSScript.EvaluatorConfig.DebugBuild = config.DebugBuild;
        }

        /// <summary>
        /// Configurates CSSCript settings
        /// </summary>
        private static void ConfigCSScript() {
            // Build reads CodeDom results: CompilerErrors from CompilingHistory, which the next
            // line turns on, and a CompilerErrorCollection from CompilerException data.
            CSScript.EvaluatorConfig.Engine = EvaluatorEngine.CodeDom;
            //summary: To log compiling errors later
            CSScript.KeepCompilingHistory = true;
        }

        /// <summary>
        /// Must be called before Build, since BuildAgentTypeGetter loops over this list to emit one
        /// property per agent type.
        /// </summary>
        public void RegisterAgentTypes(List<IAgentType> agentTypes) {
            _agentTypes = agentTypes;
        }

        /// <summary>
        /// Read-only view over the live list, so it also shows messages added by later Build calls.
        /// </summary>
        public IReadOnlyCollection<ValidationMessage> ValidationResult => validationResult.AsReadOnly();

        /// <summary>
        /// Returns true only when no Error-level message is present. A reference that fails to load
        /// adds an error and returns false at once without compiling; compile errors from
        /// CompilerException and warnings from the last compile-history entry go through
        /// AddValidationResult. The written file only labels messages; the code string itself is
        /// what gets compiled.
        /// </summary>
        public bool Build() {
            var code = GenerateCode();
            var codeFile = WriteCodeToFile(code);

            try {
                var evaluator = CSScript.Evaluator;
                // ReferencedAssemblies holds one assembly per line, each added to the shared
                // evaluator.
                foreach (var reference in _config.ReferencedAssemblies.GetLines()) {
                    try {
                        evaluator.ReferenceAssembly(reference);
                    } catch (Exception e) {
                        validationResult.Add(new ValidationMessage("CodeProvider", e.Message, ValidationMessageLevel.Error));
                        return false;
                    }
                }

                var assembly = evaluator.CompileCode(code);
                asmHelper = new AsmHelper(assembly);
                //Add Warnings to ValidationResult
                if (CSScript.CompilingHistory.Any()) {
                    foreach (CompilerError error in CSScript.CompilingHistory.Last().Value.Result.Errors) {
                        AddValidationResult(error, codeFile);
                    }
                }
            } catch (CompilerException e) {
                // The error collection is read from the "Errors" data key and each entry becomes
                // one message.
                var errors = (CompilerErrorCollection)e.Data["Errors"];
                foreach (CompilerError error in errors) {
                    AddValidationResult(error, codeFile);
                }
            }

            return validationResult.All(x => x.Level != ValidationMessageLevel.Error);
        }

        /// <summary>
        /// Instantiates the compiled class for an agent type and passes agentType and agent to its
        /// generated constructor; for example an agent type named 'my agent' resolves to the class
        /// MyagentType in the Script.AgentType namespace.
        /// </summary>
        public AgentTypeBase CreateAgentTypeBase(IAgentType agentType, AgentBase agent) {
            if (asmHelper == null) {
                throw new ApplicationException("You have to call Build() first.");
            }

            // The class name is sanitised as AgentTypeClass does when it writes the class.
            var className = AgentTypeClass.GenerateClassName(agentType.Name);
            return (AgentTypeBase)asmHelper.CreateObject($"{AgentTypeClass.GetNamespace()}.{className}Type", agentType, agent);
        }

        /// <summary>
        /// Returns the generated method name as an object holding a string, e.g. '_' plus the
        /// state's 32 hex digits plus '_EntryAction'.
        /// </summary>
        public object GetMethodName(IState state, string actionName) {
            return GenerateMethodName(state.Id, actionName);
        }

        /// <summary>
        /// Agent-level hooks such as OnStepAction are generated under the agent type's Id by
        /// AddGlobalMethods, so lookup uses that same Id.
        /// </summary>
        public MethodDelegate GetAction(AgentTypeBase agentType, string actionName, params object[] args) {
            return GetAction(agentType, agentType.AgentType.Id, actionName, args);
        }

        /// <summary>
        /// These overloads differ only in which Id they pass; it must be the Id the matching
        /// AgentTypeClass.Add call used, because the method name is built from it.
        /// </summary>
        public MethodDelegate GetAction(AgentTypeBase agentType, IState state, string actionName, params object[] args) {
            return GetAction(agentType, state.Id, actionName, args);
        }

        public MethodDelegate GetAction(AgentTypeBase agentType, IEntryPoint entryPoint, string actionName, params object[] args) {
            return GetAction(agentType, entryPoint.Id, actionName, args);
        }
        public MethodDelegate GetAction(AgentTypeBase agentType, ITransition transition, string actionName, params object[] args) {
            return GetAction(agentType, transition.Id, actionName, args);
        }
        /// <summary>
        /// Typed variant for transition methods with a result, such as Condition (bool) or Timeout
        /// (double) emitted by AddMethod&lt;T&gt;.
        /// </summary>
        public MethodDelegate<T> GetAction<T>(AgentTypeBase agentType, ITransition transition, string actionName, params object[] args) {
            return GetAction<T>(agentType, transition.Id, actionName, args);
        }

        /// <summary>
        /// Builds the name with GenerateMethodName and resolves it on the given compiled instance;
        /// args go to asmHelper.GetMethod unchanged.
        /// </summary>
        private MethodDelegate GetAction(AgentTypeBase agentType, Guid id, string actionName, params object[] args) {
            if (asmHelper == null) {
                throw new Exception("You have to call Build() first.");
            }

            var method = GenerateMethodName(id, actionName);
            return asmHelper.GetMethod(agentType, method, args);
        }

        public MethodDelegate<T> GetAction<T>(AgentTypeBase agentType, Guid id, string actionName, params object[] args) {
            if (asmHelper == null) {
                throw new Exception("You have to call Build() first.");
            }

            var method = GenerateMethodName(id, actionName);
            return asmHelper.GetMethod<T>(agentType, method, args);
        }

        /// <summary>
        /// Path is CommonApplicationData\Simio\AgentLibrary\&lt;model name&gt;Model.cs; the folder
        /// is created on demand, so even asking for the path can create it.
        /// </summary>
        public static string GetCodeFile(SimioAPI.IModel model) {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Simio", "AgentLibrary");
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, model.Name + "Model.cs");
        }

        /// <summary>
        /// Replaces any earlier file for the model; on any IO failure it logs and returns null, and
        /// messages then carry the compiler's own file name.
        /// </summary>
        private string WriteCodeToFile(string code) {
            try {
                var codeFile = GetCodeFile(model);
                if (File.Exists(codeFile)) {
                    File.Delete(codeFile);
                }

                using (var writer = new StreamWriter(codeFile)) {
                    writer.Write(code);
                }

                return codeFile;
            } catch (Exception e) {
                logger.Error(e, "Error in WriteCodeToFile");
                return null;
            }
        }

        /// <summary>
        /// Formats as '(line, column): number: text (file)', e.g. '(12, 5): CS1002: ; expected
        /// (...Model.cs)'; IsWarning decides Warning or Error, and only Errors make Build return
        /// false.
        /// </summary>
        private void AddValidationResult(CompilerError error, string codeFile) {
            validationResult.Add(new ValidationMessage("CodeProvider",
                                                       $"({error.Line}, {error.Column}): {error.ErrorNumber}: {error.ErrorText} ({(string.IsNullOrEmpty(codeFile) ? error.FileName : codeFile)})",
                                                       error.IsWarning ? ValidationMessageLevel.Warning : ValidationMessageLevel.Error));
        }

        /// <summary>
        /// Usings must come first in a C# file, agent classes follow and the Functions class goes
        /// last; reading each AgentTypeClass.Code here also inserts that class's header.
        /// </summary>
        private string GenerateCode() {
            var code = new StringBuilder();
            AddUsings(code);

            foreach (var agentTypeClass in agentTypeClassList) {
                code.AppendLine(agentTypeClass.Code);
            }

            CreateFunctionClass(code);

            return code.ToString();
        }

        /// <summary>
        /// Six fixed usings are always emitted; each non-blank line of _config.Usings adds one
        /// more, with a semicolon appended only if missing, so 'System.Text' becomes 'using
        /// System.Text;'. The API using lets generated argument types such as IMessage resolve by
        /// short name.
        /// </summary>
        private void AddUsings(StringBuilder code) {
            code.AppendLine("using System;");
            code.AppendLine("using System.Linq;");
            code.AppendLine("using TeltaLix.Types;");
            code.AppendLine("using System.Collections.Generic;");
            code.AppendLine("using TeltaLix.Extensions;");
            code.AppendLine("using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine.API;");
            foreach (var x in _config.Usings.GetLines().Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x))) {
                code.AppendLine($"using {x}" + (x.EndsWith(";") ? "" : ";"));
            }

            code.AppendLine();
        }

        /// <summary>
        /// Emits the Functions class in &lt;CodeProvider namespace&gt;.Script.AgentType, which each
        /// generated agent constructor instantiates; it holds each Function's Code, set only once
        /// that Function is disposed, followed by one property per registered agent type.
        /// </summary>
        public void CreateFunctionClass(StringBuilder code) {
            var funcNamespace = typeof(CodeProvider).Namespace;

            code.AppendLine();
            code.AppendLine(@"namespace " + funcNamespace + @".Script.AgentType {
    public class Functions : FunctionsBase {
        public Functions(API.IAgentType agentType, API.IAgent agent) : base(agentType, agent) {
        }
");
            foreach (var function in functionList) {
                code.AppendLine(function.Code);
            }

            code.Append(BuildAgentTypeGetter());

            code.Append(@"    }
}
");
        }

        /// <summary>
        /// Each registered agent type yields a property named exactly as the agent type, without
        /// GenerateClassName, that returns AgentsInFreespace for that name; _agentTypes must be set
        /// by RegisterAgentTypes first.
        /// </summary>
        public StringBuilder BuildAgentTypeGetter() {
            var agentTypeGetter = new StringBuilder();
            foreach (var agentType in _agentTypes) {
                agentTypeGetter.AppendLine($@"
        /// <summary>");
                agentTypeGetter.AppendLine($@"        /// Enumerates the agents of type '{agentType.Name}'");
                agentTypeGetter.Append($@"        /// </summary>");
                agentTypeGetter.Append($@"
        public IEnumerable<AgentBase> {agentType.Name} {{
            get {{
                return API.Global.Context.ExecutionContext.AgentsInFreespace(""{agentType.Name}"");
            }}
        }}
");
            }

            return agentTypeGetter;
        }

        /// <summary>
        /// Only agent type classes are removed; functionList, validationResult and asmHelper keep
        /// their contents.
        /// </summary>
        public void Clear() {
            agentTypeClassList.Clear();
        }

        /// <summary>
        /// The new class shares functionList, so functions added later still get fields in its
        /// constructor as long as they exist before its Code is first read.
        /// </summary>
        public AgentTypeClass AddAgentTypeClass(string name) {
            var result = new AgentTypeClass(name, functionList);
            agentTypeClassList.Add(result);
            return result;
        }

        /// <summary>
        /// The returned Function must be disposed before Build, since disposing it is what produces
        /// its Code.
        /// </summary>
        public Function AddFunction(string name) {
            var result = new Function(name);
            functionList.Add(result);
            return result;
        }

        /// <summary>
        /// Format 'N' writes the Guid as 32 hex digits without hyphens, so an element id plus
        /// 'Guard' gives '_' + 32 digits + '_Guard', a valid identifier unique per element and
        /// action.
        /// </summary>
        private static string GenerateMethodName(Guid id, string actionName) {
            return $"_{id:N}_{actionName}";
        }

        /// <summary>
        /// Gets C# type name (e.g. return "int" instead of "Int32")
        /// </summary>
        private static string GetTypeName(Type t) {
            // Maps CLR types to C# keywords, e.g. typeof(bool) gives 'bool' and typeof(object)
            // gives 'object', matching what AddMethod writes as return type.
            using (var provider = new CSharpCodeProvider()) {
                CodeTypeReference typeRef = new CodeTypeReference(t);
                return provider.GetTypeOutput(typeRef);
            }
        }

        /// <summary>
        /// Builds the source of one generated agent class. Methods are appended as Add calls
        /// arrive, Dispose appends the closing braces, and the first read of Code inserts the
        /// header and constructor at the start and caches the text, so every Add call and Dispose
        /// must come before Code is read.
        /// </summary>
        public class AgentTypeClass : IDisposable {
            private readonly IEnumerable<Function> functions;
            private readonly StringBuilder codeBuilder = new StringBuilder();
            /// <summary>
            /// Null until Code is first read; builder changes after that no longer show.
            /// </summary>
            private string code;

            /// <summary>
            /// id is the raw agent type name; Name is its sanitised class-name form.
            /// </summary>
            public AgentTypeClass(string id, IEnumerable<Function> functions) {
                Id = id;
                Name = GenerateClassName(id);
                this.functions = functions;
            }

            public static string GetNamespace() {
                var funcNamespace = typeof(CodeProvider).Namespace;
                return funcNamespace + ".Script.AgentType";
            }

            /// <summary>
            /// For each shared Function declares a readonly delegate field named like the function
            /// and assigns it from the Functions instance, so generated bodies can call a function
            /// by its bare name. Inserting at index 0 puts this header before the methods already
            /// appended.
            /// </summary>
            private void CreateConstructor() {
                var functionsHead = new StringBuilder();
                var functionsInConstructor = new StringBuilder();
                foreach (var function in functions) {
                    functionsHead.AppendLine($"        private readonly {function.GetFuncType()} {function.Name};");
                    functionsInConstructor.AppendLine($"            this.{function.Name} = this.func.{function.Name};");
                }

                codeBuilder.Insert(0, string.Format(@"namespace {0} {{
    public class {1}Type : AgentTypeBase {{
        private readonly Functions func;
{2}
        public {3}Type(API.IAgentType agentType, API.IAgent agent) : base(agentType, agent) {{
            this.func = new Functions(agentType, agent);
{4}
        }}
", GetNamespace(), Name, functionsHead, Name, functionsInConstructor));
            }

            /// <summary>
            /// Appends prebuilt property code straight into the class body; must happen before Code
            /// is read.
            /// </summary>
            public void AddAgentTypes(StringBuilder agentTypeGetter) {
                codeBuilder.Append(agentTypeGetter);
            }

            /// <summary>
            /// The entry point's action becomes a void method named from its Id and 'Action'.
            /// </summary>
            public void AddEntryPoint(IEntryPoint entryPoint) {
                string logComment = "EntryPoint '" + (string.IsNullOrEmpty(entryPoint.Name) ? "???" : entryPoint.Name) + "'";
                AddMethod(entryPoint.Id, "Action", entryPoint.Action, logComment);
            }

            /// <summary>
            /// Adds five void hooks, all keyed by the agent type's Id; a missing name shows as
            /// '???' in the summary.
            /// </summary>
            public void AddGlobalMethods(IAgentType agentType) {
                string logComment = "OnStartup for '" + (string.IsNullOrEmpty(agentType.Name) ? "???" : agentType.Name) + "'";
                AddMethod(agentType.Id, "OnStartupAction", agentType.OnStartupAction, logComment);
                logComment = "OnDestroyAction for '" + (string.IsNullOrEmpty(agentType.Name) ? "???" : agentType.Name) + "'";
                AddMethod(agentType.Id, "OnDestroyAction", agentType.OnDestroyAction, logComment);
                logComment = "OnArrivalAction for '" + (string.IsNullOrEmpty(agentType.Name) ? "???" : agentType.Name) + "'";
                AddMethod(agentType.Id, "OnArrivalAction", agentType.OnArrivalAction, logComment);
                logComment = "OnBeforeStepAction for '" + (string.IsNullOrEmpty(agentType.Name) ? "???" : agentType.Name) + "'";
                AddMethod(agentType.Id, "OnBeforeStepAction", agentType.OnBeforeStepAction, logComment);
                logComment = "OnStepAction for '" + (string.IsNullOrEmpty(agentType.Name) ? "???" : agentType.Name) + "'";
                AddMethod(agentType.Id, "OnStepAction", agentType.OnStepAction, logComment);
            }

            /// <summary>
            /// IActionState is tested first, so a state implementing both interfaces only gets its
            /// Action; a state of neither kind adds nothing.
            /// </summary>
            public void AddState(IState state) {
                if (state is IActionState actionState) {
                    AddState(actionState);
                } else if (state is IEntryExitState stateWithEntryExit) {
                    AddState(stateWithEntryExit);
                }
            }

            private void AddState(IActionState state) {
                string logComment = "State '" + (string.IsNullOrEmpty(state.Name) ? "???" : state.Name) + "'";
                AddMethod(state.Id, "Action", state.Action, logComment);
            }

            private void AddState(IEntryExitState state) {
                string logComment = "State '" + (string.IsNullOrEmpty(state.Name) ? "???" : state.Name) + "'";
                AddMethod(state.Id, "EntryAction", state.EntryAction, logComment);
                AddMethod(state.Id, "ExitAction", state.ExitAction, logComment);
            }

            /// <summary>
            /// Branch transitions get only a BranchCondition, and only when IsBranchCondition;
            /// others get one trigger method chosen by TransitionType. Guard is added when
            /// HasGuard, and the void Action is always added, taking an IMessage msg argument only
            /// for message transitions.
            /// </summary>
            public void AddTransition(ITransition transition) {
                var arguments = new List<MethodArgument>();
                var logComment = "Transition '" + (string.IsNullOrEmpty(transition.Name) ? "???" : transition.Name) + "'";

                if (transition.IsFromBranch) {
                    if (transition.IsBranchCondition) {
                        AddMethod<bool>(transition.Id, "BranchCondition", transition.BranchCondition, logComment);
                    }
                } else {
                    if (transition.TransitionType == UI.Shapes.TransitionType.Timeout) {
                        AddMethod<double>(transition.Id, "Timeout", transition.Timeout, logComment);
                    } else if (transition.TransitionType == UI.Shapes.TransitionType.Rate) {
                        AddMethod<double>(transition.Id, "Rate", transition.Rate, logComment);
                    } else if (transition.TransitionType == UI.Shapes.TransitionType.Condition) {
                        AddMethod<bool>(transition.Id, "Condition", transition.Condition, logComment);
                    } else if (transition.TransitionType == UI.Shapes.TransitionType.Message) {
                        arguments.Add(new MethodArgument(typeof(API.IMessage), "msg"));
                        // Body 'typeof(' + MessageType + ')' later gets 'return ' prefixed, e.g.
                        // MessageType 'Foo' yields 'return typeof(Foo);' in a method returning
                        // object.
                        AddMethod<object>(transition.Id, "MessageType", "typeof(" + transition.MessageType + ")", logComment);
                        if (transition.MessageFireTransition == UI.Shapes.MessageFireTransition.OnParticularMessage) {
                            AddMethod<object>(transition.Id, "Message", transition.Message, logComment, new MethodArgument(typeof(API.IMessage), "msg"));
                        } else if (transition.MessageFireTransition == UI.Shapes.MessageFireTransition.TrueExpression) {
                            AddMethod<bool>(transition.Id, "MessageTrueExpression", transition.MessageTrueExpression, logComment, new MethodArgument(typeof(API.IMessage), "msg"));
                        }
                    }
                }

                if (transition.HasGuard) {
                    AddMethod<bool>(transition.Id, "Guard", transition.Guard, logComment);
                }

                AddMethod(transition.Id, "Action", transition.Action, logComment, arguments.ToArray());
            }

            private void AddMethod(Guid id, string methodName, string body, string comment = null, params MethodArgument[] args) {
                AddMethod(id, methodName, body, null, comment, args);
            }

            private void AddMethod<T>(Guid id, string methodName, string body, string comment = null, params MethodArgument[] args) {
                AddMethod(id, methodName, body, typeof(T), comment, args);
            }

            /// <summary>
            /// Appends one public method, void when returnType is null. For a typed method an empty
            /// body becomes 'true' for bool and 'default(T)' otherwise, and 'return ' is prefixed
            /// unless the trimmed body starts with it; e.g. Timeout body '5' yields 'public double
            /// _&lt;id&gt;_Timeout() { return 5; }'.
            /// </summary>
            private void AddMethod(Guid id, string methodName, string body, Type returnType, string comment = null, params MethodArgument[] args) {
                string actionReturnType = "";
                if (returnType != null) {
                    actionReturnType = GetTypeName(returnType);
                    if (string.IsNullOrEmpty(body)) {
                        body = returnType == typeof(bool) ? "true" : "default(" + actionReturnType + ")";
                    }
                }

                // The comment becomes an XML summary block, one line per comment line.
                if (!string.IsNullOrEmpty(comment)) {
                    codeBuilder.AppendLine($@"
        /// <summary>");
                    foreach (var line in comment.GetLines()) {
                        codeBuilder.AppendLine($@"        /// {line}");
                    }

                    codeBuilder.Append($@"        /// </summary>");
                }

                string argumentDefinitions = "";
                if (args != null) {
                    foreach (var arg in args) {
                        // Type.Name is the short CLR name, e.g. 'IMessage', which resolves through
                        // the API using written by AddUsings.
                        argumentDefinitions += ", " + arg.Type.Name + " " + arg.Name;
                    }

                    if (!string.IsNullOrEmpty(argumentDefinitions)) {
                        // Dropping the leading ', ' turns ', IMessage msg' into 'IMessage msg'.
                        argumentDefinitions = argumentDefinitions.Substring(2); //remove first comma
                    }
                }

                codeBuilder.Append($@"
        public {(returnType == null ? "void" : actionReturnType)} {GenerateMethodName(id, methodName)}({argumentDefinitions}) {{
            {(returnType == null ? "" : body.TrimStart().StartsWith("return ") ? "" : "return ")}{body};
        }}
");
            }

            public string Id { get; }

            public string Name { get; }

            /// <summary>
            /// Closes the class and namespace; must run before Code is read, because Code caches
            /// the builder text on first read.
            /// </summary>
            public void Dispose() {
                codeBuilder.Append(@"    }
}
");
            }

            /// <summary>
            /// Uppercases the first character and removes spaces; only if the result is not a valid
            /// identifier does it strip characters outside the identifier Unicode categories and
            /// prefix '_' when no letter leads. Example: '2nd-agent' fails, loses '-' to give
            /// '2ndagent', then becomes '_2ndagent'. An empty value makes First() throw.
            /// </summary>
            internal static string GenerateClassName(string value) {
                var name = value.First().ToString().ToUpper() + (value.Length > 1 ? value.Substring(1) : "");
                name = name.Replace(" ", string.Empty);

                var isValid = new CSharpCodeProvider().IsValidIdentifier(name);

                if (!isValid) {
                    var rgx = new Regex(@"[^\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Nd}\p{Nl}\p{Mn}\p{Mc}\p{Cf}\p{Pc}\p{Lm}]");
                    name = rgx.Replace(name, "");

                    if (!char.IsLetter(name, 0)) {
                        name = name.Insert(0, "_");
                    }
                }

                return name;
            }

            /// <summary>
            /// The first read inserts the header and caches; later reads return the same string.
            /// </summary>
            public string Code {
                get {
                    if (code == null) {
                        CreateConstructor();
                        code = codeBuilder.ToString();
                    }

                    return code;
                }
            }

            public class MethodArgument {
                public MethodArgument(Type type, string name) {
                    Type = type;
                    Name = name;
                }

                public Type Type { get; }
                public string Name { get; }
            }
        }

        /// <summary>
        /// Builds one helper method for the Functions class: setters record parts and Dispose
        /// assembles them into Code, which is null until then. GetFuncType gives the delegate type
        /// of the matching field in each agent class.
        /// </summary>
        public class Function : IDisposable {
            private readonly List<Tuple<string, string>> arguments = new List<Tuple<string, string>>();
            private string _body;
            private string _returnType;

            public Function(string name) {
                Name = name;
            }

            public string Name { get; }

            public void SetBody(string body) {
                _body = body;
            }

            public void SetReturnType(string returnType) {
                _returnType = returnType;
            }

            /// <summary>
            /// Stored as (name, type); Build and GetFuncType emit the type before the name.
            /// </summary>
            public void AddArgument(string name, string type) {
                arguments.Add(new Tuple<string, string>(name, type));
            }

            public void Dispose() {
                Build();
            }

            /// <summary>
            /// Return type defaults to void. A blank body with a return type becomes 'return
            /// default(T);'; a body with exactly one non-blank line gets ';' appended when missing,
            /// so 'Log(x)' becomes 'Log(x);'; longer bodies stay as written.
            /// </summary>
            private void Build() {
                var returnType = string.IsNullOrEmpty(_returnType) ? "void" : _returnType;
                var argumentDefinitions = "";
                foreach (var tuple in arguments) {
                    argumentDefinitions += ", " + tuple.Item2 + " " + tuple.Item1;
                }

                if (!string.IsNullOrEmpty(argumentDefinitions)) {
                    argumentDefinitions = argumentDefinitions.Substring(2); //remove first comma
                }

                var body = _body;

                if (string.IsNullOrWhiteSpace(body) && !string.IsNullOrEmpty(_returnType)) {
                    body = "        return default(" + _returnType + ");";
                } else if (!string.IsNullOrWhiteSpace(body)) {
                    var lines = body.GetLines();
                    if (lines.Count(x => !string.IsNullOrWhiteSpace(x)) == 1) {
                        //there is only one non-white space line, likely no semicolon
                        var result = new StringBuilder();
                        foreach (var line in lines) {
                            result.AppendLine(line + (string.IsNullOrWhiteSpace(line) || line.TrimEnd().EndsWith(";") ? "" : ";"));
                        }

                        body = result.ToString();
                    }
                }

                Code = "        public " + returnType + " " + Name + "(" + argumentDefinitions + ") {" + Environment.NewLine + body + Environment.NewLine + "        }";
            }

            public string Code { get; private set; }
            private bool IsAction => string.IsNullOrEmpty(_returnType);

            /// <summary>
            /// Void functions map to Action, with type arguments only when there are parameters;
            /// others to Func with the return type last. Examples: no arguments and void gives
            /// 'Action', (int a, double b) void gives 'Action&lt;int,double&gt;', (int a) returning
            /// bool gives 'Func&lt;int,bool&gt;'.
            /// </summary>
            public string GetFuncType() {
                string result;
                if (IsAction) {
                    result = "Action";
                    if (arguments.Any()) {
                        result += "<";
                    }
                } else {
                    result = "Func<";
                }

                foreach (var tuple in arguments) {
                    result += tuple.Item2 + ",";
                }

                if (IsAction) {
                    result = result.TrimEnd(',');
                    if (arguments.Any()) {
                        result += ">";
                    }
                } else {
                    result += _returnType + ">";
                }

                return result;
            }
        }
    }
}
