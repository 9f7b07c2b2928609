namespace TeltaLix.Simio
{
    /// <summary>
    /// Commands the add-in sends to the host through IDesignContext.ExecuteUICommand, by name.
    /// </summary>
    public enum SimioCommand
    {
        Run
    }
}
