/*
 * An Antenna enum with aliases (One and A1 equal Main, Two and A2 equal Aux) and an integer
 * Id/Tx/Rx struct.
 */
using Eltalor.Collections;

namespace Eltalor.Data.B2050
{
    public enum Antenna
    {
        Main = 0,
        Aux = 1,
        One = Main,
        A1 = Main,
        Two = Aux,
        A2 = Aux
    }
    public struct IDFChannel
    {
        public int Id;
        public int Tx;
        public int Rx;
    }
}
