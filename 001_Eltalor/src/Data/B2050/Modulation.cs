/*
 * Radio setting choices as enums: modulation types, three power levels, and selective-calling
 * modes, in which Off is an alias that shares None's value.
 */
using System.Xml.Serialization;

namespace Eltalor.Data.B2050
{
    public enum Modulation
    {
        AM,
        LSB,
        USB,
        AFSK,
        CW,
        FM,
        CwAsk
    }

    public enum Power
    {
        Low,
        Medium,
        High
    }

    public enum SelcallMode
    {
        None,
        International,
        CCIR,
        OEM,
        RFDS,
        Off = None,
        Std,
        FleetCall,
        Silent
    }
}
