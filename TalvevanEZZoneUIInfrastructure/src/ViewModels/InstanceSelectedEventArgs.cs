using System;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// InstanceSelectedEventArgs
    /// </summary>
    public class InstanceSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// The selected instance.
        /// </summary>
        public InstanceViewModel Instance { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSelectedEventArgs"/> class.
        /// </summary>
        /// <param name="instance">The selected instance.</param>
        public InstanceSelectedEventArgs(InstanceViewModel instance)
        {
            Instance = instance;
        }
    }
}
