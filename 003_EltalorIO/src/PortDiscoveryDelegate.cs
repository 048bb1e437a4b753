/*
 * Signature for a function that returns an array of ports.
 */
namespace Eltalor.IO
{
    public delegate Port[] PortDiscoveryDelegate();
}
