/******************************************************************************

    Devices/ProtocolDevice.cs
    -
        Script Command based device.
    -
    v1.0.0.x

******************************************************************************/

namespace Eltalor.IO.Devices
{
    /// <summary>
    /// Adds no members of its own, so all behavior comes from IOStream.
    /// </summary>
    public class ProtocolDevice : IOStream
    {
        public ProtocolDevice()
        {
        }
    }
}
