// Declares the namespaces that BaseValueFunction.cs and EventArgs.cs name in their using
// directives; no type of this library lives in them.
namespace Talvevan.EZZone.Watbus.Platform
{
}

namespace Talvevan.EZZone.Watbus.BusLayer
{
}
