using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraDiagram;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// A state of a chart. Its transitions are the transition connectors that begin at it, its entry
    /// point the entry point shape whose connector ends at it, its super state the composite state
    /// that holds it.
    /// </summary>
    public abstract class StateShapeBase : SimioAgentState, IState
    {
        private DiagramControlEx Chart => (DiagramControlEx)Diagram;

        public IEntryPoint EntryPoint => Chart.Items.OfType<IEntryPoint>().FirstOrDefault(x => x.State == this);

        public bool IsEntryPointState => EntryPoint != null && !EntryPoint.IsInitialStatePointer;

        public bool IsInitialState => EntryPoint != null && EntryPoint.IsInitialStatePointer;

        public IEnumerable<ITransition> Transitions => Chart.Items.OfType<ITransition>().Where(x => x.SourceState == this);

        public ICompositeState SuperState => ParentItem as ICompositeState;
    }

    /// <summary>
    /// A state with entry and exit actions.
    /// </summary>
    public class StateShape : StateShapeBase, IEntryExitState
    {
    }

    /// <summary>
    /// A state that runs its action when it is entered.
    /// </summary>
    public class ActionStateShape : StateShapeBase, IActionState
    {
    }

    public class FinalStateShape : ActionStateShape, IFinalState
    {
    }

    public class BranchStateShape : StateShapeBase, IBranchState
    {
    }

    /// <summary>
    /// Entering it re-enters the state last visited in its composite state: the direct sub-state
    /// (shallow) or the innermost one (deep).
    /// </summary>
    public class HistoryStateShape : ActionStateShape, IHistoryState
    {
        public bool IsDeep { get; set; }
        public IState MostRecentlyVisitedState { get; set; }
        public IState MostRecentlyDeepVisitedState { get; set; }
    }

    public class CompositeStateShape : StateShapeBase, ICompositeState, IDiagramContainer
    {
        public List<DiagramItem> Items { get; } = new List<DiagramItem>();

        public IEnumerable<IState> SubStates => Items.OfType<IState>();

        public IState InitialState => SubStates.FirstOrDefault(x => x.IsInitialState);
    }

    /// <summary>
    /// Points at the chart's first state with a plain connector; inside a composite state it points
    /// at the composite's initial state.
    /// </summary>
    public class EntryPointShape : SimioAgentState, IEntryPoint
    {
        public IState State => ((DiagramControlEx)Diagram).Items.OfType<DiagramConnector>().FirstOrDefault(x => x.BeginItem == this)?.EndItem as IState;

        public bool IsInitialStatePointer => ParentItem is ICompositeState;
    }
}
