// The code names Unity and the service locator by their former namespaces (Microsoft.Practices.Unity,
// Microsoft.Practices.ServiceLocation); the served packages declare them as Unity and CommonServiceLocator.
global using Unity;
global using CommonServiceLocator;

namespace Microsoft.Practices.Unity
{
}

namespace Microsoft.Practices.ServiceLocation
{
}
