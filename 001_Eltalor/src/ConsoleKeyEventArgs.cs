/*
 * Event data that copies the key, its character and the modifier flags out of a ConsoleKeyInfo
 * into read-only properties for handlers.
 */
using System;

namespace Eltalor
{
    public class ConsoleKeyEventArgs : EventArgs
    {
        public ConsoleKeyEventArgs(ConsoleKeyInfo keyInfo)
        {
            Key = keyInfo.Key;
            KeyChar = keyInfo.KeyChar;
            Modifiers = keyInfo.Modifiers;
        }

        public ConsoleKey Key { get; private set; }
        public char KeyChar { get; private set; }
        public ConsoleModifiers Modifiers { get; private set; } 

    }
}
