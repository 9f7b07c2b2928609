// Replacement for ImpromptuInterface, which is not served here: makes any object act like an interface.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;

namespace ImpromptuInterface
{
    public static class Impromptu
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static T ActLike<T>(this object originalDynamic) where T : class
        {
            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new ActLikeInterceptor(originalDynamic));
        }

        private sealed class ActLikeInterceptor : IInterceptor
        {
            private readonly object _target;

            public ActLikeInterceptor(object target)
            {
                _target = target;
            }

            public void Intercept(IInvocation invocation)
            {
                var method = invocation.Method;
                var returnType = method.ReturnType;
                object value;
                if (method.IsSpecialName && method.Name.StartsWith("get_", StringComparison.Ordinal)
                    && invocation.Arguments.Length == 0)
                {
                    if (TryGetMember(method.Name.Substring(4), out value) && IsAssignable(returnType, value))
                    {
                        invocation.ReturnValue = value;
                        return;
                    }
                }
                else if (TryGetMember(method.Name, out value) && value is Delegate del)
                {
                    try
                    {
                        value = del.DynamicInvoke(invocation.Arguments);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        throw;
                    }

                    if (returnType != typeof(void))
                    {
                        invocation.ReturnValue = value ?? DefaultOf(returnType);
                    }

                    return;
                }

                // A member the target lacks yields the return type's default value here, whereas
                // ImpromptuInterface would throw a runtime binder exception.
                invocation.ReturnValue = DefaultOf(returnType);
            }

            private bool TryGetMember(string name, out object value)
            {
                value = null;
                if (_target == null)
                {
                    return false;
                }

                var type = _target.GetType();
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    value = property.GetValue(_target, null);
                    return true;
                }

                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    value = field.GetValue(_target);
                    return true;
                }

                return false;
            }

            private static bool IsAssignable(Type type, object value)
            {
                return value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value);
            }

            private static object DefaultOf(Type type)
            {
                return type == typeof(void) || !type.IsValueType ? null : Activator.CreateInstance(type);
            }
        }
    }
}
