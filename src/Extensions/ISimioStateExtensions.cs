/*
 * Reads and writes Simio state values as plain objects. String and date-time states are read
 * directly. For a real state, the initial value is reached by reflection through private fields of
 * fixed names, and its runtime type decides whether the result is a Vector3, an int, an
 * intelligent object, a bool or a double. Writing dispatches on the runtime type of the value and
 * stores bools as 1 or 0, which is the encoding the boolean read branch expects.
 */
using SimioAPI;
using System;
using System.Reflection;
using TeltaLix.Types;

namespace TeltaLix.Extensions {
    public static class ISimioStateExtensions {
        public static object GetStateValue(this IState state) {
            // Get value of string
            if (state is IStringState) return ((IStringState)state).Value;
            if (state is IDateTimeState) return ((IDateTimeState)state).Value;

            if (state is IRealState) {
                // If a field is missing, its lookup yields null. That null passes along the
                // null-conditional chain until the method ends at return null.
                var initializerField = state.GetType().GetField("cd73d719f58c8196a32e78890d2d21de8", BindingFlags.Instance | BindingFlags.NonPublic);
                var initializer = initializerField != null ? initializerField.GetValue(state) : null;

                var initialValueField = initializer?.GetType().GetField("c1060b4a0a1e119a8d7d868b76fd4b328", BindingFlags.Instance | BindingFlags.NonPublic);
                var initialValue = initialValueField != null ? initialValueField.GetValue(initializer) : null;

                var initialValueType = initialValue?.GetType();

                // For this type name, three private double fields are read. They are returned as a
                // Vector3 only when all three were found.
                if (initialValueType?.FullName == "A.c29ddb15beae828ff32125f88df217773") {
                    var xField = initialValueType.GetField("cf02b1cf20bf927a57f451d241a5b24b0", BindingFlags.Instance | BindingFlags.NonPublic);
                    var x = xField != null ? (double?)xField.GetValue(initialValue) : null;
                    var yField = initialValueType.GetField("c9a8cad3f0568d5224fc9df3dc131ec72", BindingFlags.Instance | BindingFlags.NonPublic);
                    var y = yField != null ? (double?)yField.GetValue(initialValue) : null;
                    var zField = initialValueType.GetField("c38bedc16b657ad294e591e44ab9b138b", BindingFlags.Instance | BindingFlags.NonPublic);
                    var z = zField != null ? (double?)zField.GetValue(initialValue) : null;

                    if (x.HasValue && y.HasValue && z.HasValue) {
                        return new Vector3(x.Value, y.Value, z.Value);
                    }
                } else if (initialValueType?.FullName == "A.cfa0afe43057fa9c9e1416e87db54a06a") {
                    var valueField = initialValueType.GetField("ce590c91d6f591a1cba49e9bc7d63c993", BindingFlags.Instance | BindingFlags.Public);
                    var value = valueField != null ? (int?)valueField.GetValue(initialValue) : null;

                    if (value.HasValue) {
                        return value.Value;
                    }
                } else if (initialValueType?.FullName == "A.cf2fabc8ed0700e013487faa995f79d6a") {
                    var valuePropertyInfo = initialValueType.GetProperty("c380d94a9e1a14a1dbd0bfc0dec74689e", BindingFlags.Instance | BindingFlags.Public);
                    var value = valuePropertyInfo != null ? valuePropertyInfo.GetValue(initialValue, null) : null;

                    return value as IIntelligentObject;
                } else if (initialValue is bool) {
                    // A boolean state: its current value is stored as 1 or 0
                    return ((IRealState)state).Value != 0;
                } else if (initialValueType?.FullName == "System.Double") {
                    // Value is double
                    return ((IRealState)state).Value;
                }
            }

            // This is reached for other state kinds, unrecognised initial value types, and Vector3
            // or int branches whose fields were not found.
            return null;
        }

        /// <summary>
        /// The branch is chosen by the value's runtime type, not by the state's. Int, double and
        /// bool all go to an IRealState, and a state of a different kind makes the cast throw.
        /// </summary>
        public static void SetStateValue(this IState state, object value) {
            if (value is string) {
                ((IStringState)state).Value = (string)value;
            } else if (value is int) {
                ((IRealState)state).Value = (int)value;
            } else if (value is double) {
                ((IRealState)state).Value = (double)value;
            } else if (value is bool) {
                ((IRealState)state).Value = (bool)value ? 1 : 0;
            } else if (value is DateTime) {
                ((IDateTimeState)state).Value = (DateTime)value;
            } else {
                // A null value, or any type not listed, such as float or long, ends here.
                throw new ArgumentException($"Unkown Type of value ({value?.GetType()})");
            }
        }
    }
}
