namespace Eltalor.IO
{
    /// <summary>
    /// ASCII control bytes sent to devices.
    /// </summary>
    public static class ASCII
    {
        public const byte CR = 13;
    }
}
