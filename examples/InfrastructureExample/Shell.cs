namespace InfrastructureExample
{
    using System;
    using System.Collections.Generic;

    using CommonServiceLocator;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Logging;

    using Talvevan.EZZone.UI.Infrastructure.Services;
    using Talvevan.EZZone.UI.Infrastructure.Utility;

    using Unity;

    /// <summary>
    /// The part an application shell plays for the library: a Unity container with the library's
    /// services, reached by the services through the service locator.
    /// </summary>
    public static class Shell
    {
        #region Methods

        /// <summary>
        /// Makes the container, registers the services and points the service locator at it. The
        /// logger is made first: it is the model's logger as well, which the services write to.
        /// </summary>
        /// <returns>The container.</returns>
        public static IUnityContainer Create()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterInstance<IUIThreadInvoker>(new DirectInvoker());
            container.RegisterInstance<IResourceManager>(new KeyTexts());
            container.RegisterSingleton<ILoggerFacade, LoggingService>();
            container.RegisterSingleton<IUserSettingsService, UserSettingsService>();
            container.RegisterSingleton<IXmlService, XmlService>();
            container.RegisterSingleton<FileService>();
            container.RegisterType<IFileService, FileService>();
            container.RegisterSingleton<ISystemImageService, SystemImageService>();
            container.RegisterSingleton<IModelService, ModelService>();
            UnityServiceLocator locator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            container.Resolve<ILoggerFacade>();
            return container;
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// The service locator over the container.
        /// </summary>
        private class UnityServiceLocator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer container;

            public UnityServiceLocator(IUnityContainer container)
            {
                this.container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return this.container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return this.container.ResolveAll(serviceType);
            }
        }

        /// <summary>
        /// A console has no UI thread: actions run on the caller's thread.
        /// </summary>
        private class DirectInvoker : IUIThreadInvoker
        {
            public void Invoke(Action executeMethod)
            {
                executeMethod();
            }
        }

        /// <summary>
        /// Texts by their keys. The library's ResourceManager reads the translations from SQL Server
        /// LocalDB and reports a failure in a WPF message box; Mono has neither.
        /// </summary>
        private class KeyTexts : IResourceManager
        {
            public string CultureKey { get; set; } = "en";

            public string CultureKeyName
            {
                get { return this.CultureKey; }
            }

            public string GetValue(int key)
            {
                return key.ToString();
            }

            public string GetValue(string key)
            {
                return key;
            }

            public int LookUpNumericValue(string key)
            {
                return 0;
            }

            public void LoadTranslationsForCulture(string newCultureKey)
            {
                this.CultureKey = newCultureKey;
            }
        }

        #endregion Nested Types
    }
}
