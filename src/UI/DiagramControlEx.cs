using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraDiagram;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;
using TeltaLix.UI.Shapes;

namespace TeltaLix.UI
{
    /// <summary>
    /// A state chart: the diagram's items, those inside composite states included, seen as states,
    /// entry points and transitions.
    /// </summary>
    public class DiagramControlEx : DiagramControl
    {
        static DiagramControlEx()
        {
            foreach (var type in new[] { typeof(StateShape), typeof(ActionStateShape), typeof(FinalStateShape), typeof(BranchStateShape),
                         typeof(HistoryStateShape), typeof(CompositeStateShape), typeof(EntryPointShape), typeof(TransitionConnector) })
            {
                RegisterItemType(type);
            }
        }

        public IEnumerable<IState> States => Items.OfType<IState>();

        /// <summary>
        /// Every item of the chart, the items of containers after their container.
        /// </summary>
        public new IEnumerable<DiagramItem> Items => AllItems(base.Items);

        private static IEnumerable<DiagramItem> AllItems(IEnumerable<DiagramItem> items)
        {
            return items.SelectMany(x => new[] { x }.Concat(x is IDiagramContainer container ? AllItems(container.Items) : Enumerable.Empty<DiagramItem>()));
        }
    }
}
