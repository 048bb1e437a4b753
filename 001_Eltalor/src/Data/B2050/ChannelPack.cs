using Eltalor.Collections;

namespace Eltalor.Data.B2050
{
    public enum Antenna
    {
        Main = 0,
        Aux = 1
    }
    public struct IDFChannel
    {
        public int Id;
        public int Tx;
        public int Rx;
    }
}
