/******************************************************************************

    IORWAttribute.cs
    -
        I/O Text Command R/W Attribute
    -
    v0.2.0.0

******************************************************************************/

using System;

namespace Eltalor.IO
{
    /// <summary>
    /// Attribute to assign strings as Commands to read and write to specific property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class IORWAttribute : Attribute
    {
        public string Reader { get; private set;}

        public string Writer { get; private set;}

        public IORWType RWType { get; private set; }

        /// <summary>
        /// Reader sets only Reader, Writer sets only Writer, and Both puts the same command in
        /// both. Any other enum value leaves both null but still records the type.
        /// </summary>
        public IORWAttribute(string readwrite, IORWType type)
        {
            RWType = type;
            switch (type)
            {
                case IORWType.Reader:
                    Reader = readwrite;
                    break;
                case IORWType.Writer:
                    Writer = readwrite;
                    break;
                case IORWType.Both:
                    Reader = Writer = readwrite;
                    break;
            }
        }

        /// <summary>
        /// Separate read and write commands are always recorded as Both, even when one of them is
        /// null.
        /// </summary>
        public IORWAttribute(string read, string write)
        {
            Reader = read;
            Writer = write;
            RWType = IORWType.Both;
        }
    }
}
