/*
 * Descends through nested composite states to the state that would be entered first.
 */
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.Extensions {
    public static class IStateExtensions {
        /// <summary>
        /// Follows InitialState while it is set. If composite A starts at composite B, which starts
        /// at leaf C, the result is C. A non-composite state returns itself.
        /// </summary>
        public static IState GetInnerState(this IState state) {
            while ((state as ICompositeState)?.InitialState != null) {
                state = ((ICompositeState)state).InitialState;
            }

            return state;
        }
    }
}
