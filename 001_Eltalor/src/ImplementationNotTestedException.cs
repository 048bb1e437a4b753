/*
 * Exception with a fixed message for implementations not yet tested.
 */
using System;
namespace Eltalor
{
	public class ImplementationNotTestedException : Exception
	{
		public ImplementationNotTestedException() : base("Implementation has not been tested.")
		{

		}
	}
}
