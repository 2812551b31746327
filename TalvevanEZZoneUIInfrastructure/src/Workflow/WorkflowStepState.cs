namespace Talvevan.EZZone.UI.Infrastructure.Workflow {
    /// <summary>
    /// Enum for the work flow step state.
    /// </summary>
    public enum WorkflowStepState {
        /// <summary>
        /// Same names and order as WorkflowProfileState, so an int cast between the two keeps each
        /// state.
        /// </summary>
        Incomplete,
        Started,
        Skipped,
        Stopped,
        Complete
    }
}
