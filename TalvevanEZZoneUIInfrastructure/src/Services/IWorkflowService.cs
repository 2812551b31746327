namespace Talvevan.EZZone.UI.Infrastructure.Services {
    using Talvevan.EZZone.UI.Infrastructure.Workflow;

    /// <summary>
    /// I Work flow service which show user controls that walk the user through some use cases.
    /// </summary>
    public interface IWorkflowService {
        /// <summary>
        /// Starts the work flow.
        /// </summary>
        /// <param name="workflow">The work flow.</param>
        void StartWorkFlow(IWorkflow workflow);
    }
}
