using System;
using DevExpress.XtraDiagram;

namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// Base of every item of a state chart: its id, name and the C# scripts the code provider
    /// turns into methods named after them.
    /// </summary>
    public abstract class SimioAgentState : DiagramItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Ignore { get; set; }
        public string Action { get; set; }
        public string EntryAction { get; set; }
        public string ExitAction { get; set; }
        public string Condition { get; set; }
        public string Guard { get; set; }
        public string MessageType { get; set; }
        public string Message { get; set; }
        public string MessageTrueExpression { get; set; }
        public string BranchCondition { get; set; }

        public override string ToString() => Name;
    }
}
