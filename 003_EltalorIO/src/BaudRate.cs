namespace Eltalor.IO
{
    /// <summary>
    /// Serial data rates; the value is the rate in bits per second.
    /// </summary>
    public enum BaudRate
    {
        Baud009600 = 9600
    }
}
