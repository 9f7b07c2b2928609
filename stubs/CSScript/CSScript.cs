// Replacement for CS-Script, which is not served here: shared settings and compile history of the script engine.
using System.Collections.Generic;
using System.CodeDom.Compiler;

namespace CSScriptLibrary
{
    public enum EvaluatorEngine
    {
        CodeDom
    }

    public class EvaluatorConfig
    {
        public EvaluatorEngine Engine { get; set; }

        public bool DebugBuild { get; set; }
    }

    public class CompilingInfo
    {
        public string Script { get; set; }

        public CompilerResults Result { get; set; }
    }

    public static class CSScript
    {
        public static EvaluatorConfig EvaluatorConfig { get; } = new EvaluatorConfig();

        public static bool KeepCompilingHistory { get; set; }

        public static List<KeyValuePair<string, CompilingInfo>> CompilingHistory { get; } = new List<KeyValuePair<string, CompilingInfo>>();

        public static CodeDomEvaluator Evaluator
        {
            // Always a new CodeDomEvaluator, ignoring EvaluatorConfig.Engine, which in CS-Script
            // chooses the evaluator.
            get { return new CodeDomEvaluator(); }
        }
    }
}
