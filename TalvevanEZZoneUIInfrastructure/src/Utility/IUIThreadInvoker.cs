using System;
namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    /// <summary>                                                                   
    /// IUIThreadInvoker                                                    
    /// </summary>                                                                  
    public interface IUIThreadInvoker
    {
        /// <summary>
        /// Invokes the specified execute method.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        void Invoke(Action executeMethod);
    }
}
