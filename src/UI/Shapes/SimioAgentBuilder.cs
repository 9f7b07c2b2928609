namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// The scripts an agent type runs around its chart, named after the hooks of the generated class.
    /// </summary>
    public abstract class SimioAgentBuilder
    {
        public string OnStartupAction { get; set; }
        public string OnDestroyAction { get; set; }
        public string OnArrivalAction { get; set; }
        public string OnBeforeStepAction { get; set; }
        public string OnStepAction { get; set; }
    }
}
