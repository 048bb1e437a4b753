/*
 * Negates a byte range in place as a two's-complement number whose last byte is least significant.
 */
namespace Eltalor
{
	public sealed class WordConverter
	{
		private WordConverter( )
		{
		}


		public static void TwosComplement( byte[] value, int start, int length )
		{
			byte carry = 1;
			int val;
			for ( int i = start + length - 1 ; i >= start ; i-- )
			{
				val = ( byte )( ~value[i] ) + carry;
				// Carry moves on only past original 0x00 bytes; e.g. {0x00,0x01} becomes
				// {0xFF,0xFF}.
				carry = ( byte )( ( val < 0x100 ) ? 0 : 1 );
				value[i] = ( byte )val;
			}
		}
	}
}
