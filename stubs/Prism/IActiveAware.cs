// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.IActiveAware), written from its callers.
using System;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// An object that knows whether it is active.
    /// </summary>
    public interface IActiveAware
    {
        /// <summary>
        /// Whether the object is active.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Raised when <see cref="IsActive"/> changes.
        /// </summary>
        event EventHandler IsActiveChanged;
    }
}
