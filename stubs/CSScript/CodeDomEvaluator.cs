// Replacement for CS-Script, which is not served here: compiles C# source in memory with CodeDom.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public class CodeDomEvaluator
    {
        private readonly List<string> _references = new List<string>();

        public CodeDomEvaluator ReferenceAssembly(string assembly)
        {
            _references.Add(Resolve(assembly));
            return this;
        }

        public Assembly CompileCode(string code)
        {
            var parameters = new CompilerParameters
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
                IncludeDebugInformation = CSScript.EvaluatorConfig.DebugBuild
            };
            parameters.ReferencedAssemblies.AddRange(CollectReferences().ToArray());

            CompilerResults results;
            using (var provider = new CSharpCodeProvider())
            {
                results = provider.CompileAssemblyFromSource(parameters, code);
            }

            if (CSScript.KeepCompilingHistory)
            {
                var key = results.PathToAssembly ?? parameters.OutputAssembly ?? "script" + (CSScript.CompilingHistory.Count + 1);
                var info = new CompilingInfo { Script = code, Result = results };
                CSScript.CompilingHistory.Add(new KeyValuePair<string, CompilingInfo>(key, info));
            }

            var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
            if (errors.Count > 0)
            {
                var message = new StringBuilder("Script compilation failed:");
                foreach (var error in errors)
                {
                    message.AppendLine().AppendFormat("({0},{1}): {2}: {3}", error.Line, error.Column, error.ErrorNumber, error.ErrorText);
                }

                var exception = new csscript.CompilerException(message.ToString());
                exception.Data["Errors"] = results.Errors;
                throw exception;
            }

            return results.CompiledAssembly;
        }

        private List<string> CollectReferences()
        {
            var paths = new List<string>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(SafeLocation(a)))
                .Select(a => a.Location);
            foreach (var path in loaded.Concat(_references))
            {
                if (names.Add(Path.GetFileNameWithoutExtension(path)))
                {
                    paths.Add(path);
                }
            }

            return paths;
        }

        private static string SafeLocation(Assembly assembly)
        {
            try
            {
                return assembly.Location;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        private static string Resolve(string assembly)
        {
            if (File.Exists(assembly))
            {
                return Path.GetFullPath(assembly);
            }

            var name = assembly.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? assembly.Substring(0, assembly.Length - 4)
                : assembly;
            Assembly loaded = null;
            try
            {
                loaded = Assembly.Load(name);
            }
            catch (Exception)
            {
                loaded = Assembly.LoadWithPartialName(name);
            }

            if (loaded == null || string.IsNullOrEmpty(loaded.Location))
            {
                throw new FileNotFoundException("Cannot resolve referenced assembly '" + assembly + "'.", assembly);
            }

            return loaded.Location;
        }
    }
}
