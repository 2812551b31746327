namespace Talvevan.EZZone.UI.Infrastructure.Workflow
{
    /// <summary>
    /// Enum for the work flow step state.
    /// </summary>
    public enum WorkflowProfileState
    {
        /// <summary>
        /// Incomplete is 0, so a state that was never set reads as Incomplete.
        /// </summary>
        Incomplete,
        Started,
        Skipped,
        Stopped,
        Complete
    }
}
