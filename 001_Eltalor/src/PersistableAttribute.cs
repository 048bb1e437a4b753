/*
 * Marker read by Settings: on a type it selects every public member, otherwise only marked
 * members.
 */
using System;

namespace Eltalor
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited=true)]
    public class PersistableAttribute : Attribute
    {
        public PersistableAttribute() { }
    }
}
