using System;
using System.Text;

namespace Eltalor
{
	/// <summary>
	/// Represents a memory logger.
	/// </summary>
	public class MemoryLogger : ILogger
	{
		/// <summary>
		/// Clear replaces this builder outright. Reads, writes and Clear all take SyncRoot so they
		/// do not interleave.
		/// </summary>
		StringBuilder message;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryLogger"/> class.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		public MemoryLogger( int capacity )
		{
			SyncRoot = new object( );
			message = new StringBuilder( capacity );
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryLogger"/> class.
		/// </summary>
		public MemoryLogger( )
		{
			SyncRoot = new object( );
			message = new StringBuilder( );
		}

		/// <summary>
		/// Gets the log as a string.
		/// </summary>
		/// <value>The log.</value>
		public string Log { get { lock ( SyncRoot ) { return message.ToString( ); } } }
		/// <summary>
		/// Clears the log.
		/// </summary>
		public void Clear( )
		{
			lock ( SyncRoot )
			{
				// The new builder keeps the old capacity, so a cleared log grows again without
				// early reallocations.
				message = new StringBuilder( message.Capacity );
			}
		}

		#region ILogger Members
		/// <summary>
		/// Gets the name of logger.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; private set; }
		/// <summary>
		/// Sets the name of the logger.
		/// </summary>
		/// <param name="name">The name.</param>
		public void SetLoggerName( string name )
		{
			Name = name;
		}
		/// <summary>
		/// Writes the specified info.
		/// </summary>
		/// <param name="info">The info.</param>
		public void Write( string info )
		{
			lock ( SyncRoot )
			{
				message.Append(info);
			}
		}

		/// <summary>
		/// Writes the notice using the specified format and options.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="format">The format.</param>
		/// <param name="options">The options.</param>
		public void Write( Notice item, string format, LoggerOptions options )
		{
			lock ( SyncRoot )
			{
				string str = item.ToString( format );
				// Each CR and each LF becomes a space, so "a\r\nb" is written as "a  b" on one
				// line.
				if ( options.Contains( LoggerOptions.RemoveCRLF ) )
					str = str.Replace( '\r', ' ' ).Replace( '\n', ' ' );
				message.Append( str );
			}
		}
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose( )
		{
		}
		#endregion

		#region ISyncRoot Members

		/// <summary>
		/// Gets the sync root.
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot { get; private set; }

		#endregion
	}
}
