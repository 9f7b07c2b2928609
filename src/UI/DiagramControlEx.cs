using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraDiagram;
using TeltaLix.IntelligentObjects.Agent.SteeringBehavior.Agent.StateMachine;

namespace TeltaLix.UI
{
    /// <summary>
    /// A state chart: the diagram's items seen as states, entry points and transitions.
    /// </summary>
    public class DiagramControlEx : DiagramControl
    {
        public IEnumerable<IState> States => Items.OfType<IState>();
    }
}
