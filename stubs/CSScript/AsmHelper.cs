// Replacement for CS-Script, which is not served here: creates objects and binds methods of a compiled script.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CSScriptLibrary
{
    public delegate object MethodDelegate(params object[] paramters);

    public delegate T MethodDelegate<T>(params object[] paramters);

    public class AsmHelper
    {
        private readonly Assembly _assembly;

        public AsmHelper(Assembly asm)
        {
            _assembly = asm ?? throw new ArgumentNullException(nameof(asm));
        }

        public object CreateObject(string typeName, params object[] args)
        {
            var type = _assembly.GetType(typeName);
            if (type == null)
            {
                throw new ApplicationException("Type " + typeName + " cannot be found in " + _assembly.FullName + ".");
            }

            return Invoke(() => Activator.CreateInstance(type, args));
        }

        public MethodDelegate GetMethod(object obj, string methodName, params object[] list)
        {
            var method = FindMethod(obj, methodName, list ?? new object[0]);
            return args => Invoke(() => method.Invoke(obj, args));
        }

        public MethodDelegate<T> GetMethod<T>(object obj, string methodName, params object[] list)
        {
            var method = GetMethod(obj, methodName, list);
            return args => (T)method(args);
        }

        private static MethodInfo FindMethod(object obj, string methodName, object[] list)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var method = obj.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && Accepts(m.GetParameters(), list));
            if (method == null)
            {
                throw new ApplicationException("Method " + methodName + " cannot be found.");
            }

            return method;
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }

            for (var i = 0; i < args.Length; i++)
            {
                var type = parameters[i].ParameterType;
                var accepted = args[i] == null
                    ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null
                    : type.IsInstanceOfType(args[i]);
                if (!accepted)
                {
                    return false;
                }
            }

            return true;
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
