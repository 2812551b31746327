namespace Talvevan.EZZone.UI.Infrastructure.Workflow {
    using System.Collections.Generic;

    /// <summary>
    /// An interface for a service that controls the life-cycle of a work flow
    /// </summary>
    public interface IWorkflow {
        /// <summary>
        /// The work flow name.
        /// </summary>
        string WorkflowName { get; }

        /// <summary>
        /// The list of steps to complete the work flow.
        /// </summary>
        IList<IWorkflowStep> WorkflowSteps { get; }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>
        /// <value>The current step.</value>
        IWorkflowStep CurrentStep { get; set; }

        /// <summary>
        /// Sets up the work flow.
        /// </summary>
        void SetupWorkflow();

        /// <summary>
        /// Updates the work flow for some state change.
        /// </summary>
        /// <param name="step">The step that changed.</param>
        void UpdateWorkflow(IWorkflowStep step);

        /// <summary>
        /// Complete the work flow.
        /// </summary>
        void CompleteWorkflow();
    }
}
