/*
 * Declares a device type that passes writes, control commands and events through the stream that
 * IOStream holds in Port.
 */
namespace Eltalor.IO.Devices
{

  public class PortDevice : Eltalor.IO.IOStream
  {
    /// <summary>
    /// Port starts null, so Write returns 0 until a stream is assigned.
    /// </summary>
    public PortDevice() {

    }
  }
}
