namespace Talvevan.EZZone.UI.Infrastructure.Workflow {
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// An interface for a service that represents the steps in a work flow.
    /// </summary>
    public interface IWorkflowProfile {
        /// <summary>
        /// The work flow step name.
        /// </summary>
        string ProfileName { get; }

        /// <summary>
        /// The work flow step user control.
        /// </summary>
        UserControl View { get; }

        /// <summary>
        /// The current state of the work flow step.
        /// </summary>
        WorkflowProfileState State { get; }

        /// <summary>
        /// A value indicating if the step can be skipped.
        /// </summary>
        bool CanSkip { get; }

        /// <summary>
        /// Start the work flow step of the work flow.
        /// </summary>
        ICommand StartCommand { get; set; }

        /// <summary>
        /// Skip the work flow step of the work flow.
        /// </summary>
        ICommand SkipCommand { get; set; }

        /// <summary>
        /// Stop the work flow step of the work flow.
        /// </summary>
        ICommand StopCommand { get; set; }

        /// <summary>
        /// Raised when the work flow step is completed.
        /// </summary>
        event EventHandler Completed;
    }
}
