using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Eltalor.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Eltalor.Windows.Forms.Editor
{
	/// <summary>
	/// Builds an RTF document from plain text. It writes a header with the font and colour tables,
	/// then the tokens, and wraps tokens matched by a descriptor in that descriptor's font, style
	/// and colour control words.
	/// </summary>
	public sealed class HighlightManager
	{
		#region RTF

		#region Enum ParseState

		/// <summary>
		/// In Match, every descriptor is tried on each token. In Span, tokens go only to the
		/// descriptor that opened the span, until it reports Finished or False.
		/// </summary>
		private enum ParseState
		{
			Match,
			Next,
			Span
		}

		#endregion
		/// <summary>
		/// Characters reserved by RTF.
		/// </summary>
		private const string RTF_RESERVED = @"\{}";

		List<HighlightDescriptor> descriptors = new List<HighlightDescriptor>( );
		/// <summary>
		/// Maps each colour to its position in colours. The RTF index is this value + 1, because
		/// "{\colortbl ;" writes an empty first entry.
		/// </summary>
		Dictionary<Color, int> colourTable = new Dictionary<Color, int>( );
		List<string> colours = new List<string>( );
		Dictionary<string, int> fontTable = new Dictionary<string, int>( );
		List<string> fonts = new List<string>( );
		string rtfHeader = "";

		/// <summary>
		/// Initializes a new instance of the <see cref="HighlightManager"/> class.
		/// </summary>
		public HighlightManager( )
		{
			// By default, newline is the only delimiter, so each line's text becomes one token.
			Delimiters = "\n";
			font = new Font( FontFamily.GenericMonospace, 10 );
			backColor = Color.White;
			foreColor = Color.Black;
			// The header is built here so Format works before any explicit update.
			DoChanged( );
		}

		#region Event Handling, Update
		/// <summary>
		/// Occurs when [changed].
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Nesting count. Each Suspend needs a matching Resume, and Changed fires only when the
		/// count is back at zero.
		/// </summary>
		int suspend = 0;

		/// <summary>
		/// Suspends this instance.
		/// </summary>
		public void Suspend( )
		{
			suspend++;
		}
		/// <summary>
		/// Resumes this instance.
		/// </summary>
		public void Resume( )
		{
			// Extra Resume calls clamp the count at zero instead of going negative.
			if ( --suspend < 0 )
				suspend = 0;
			DoChanged( );
		}
		/// <summary>
		/// Formats the specified text.
		/// </summary>
		/// <param name="text">The text.</param>
		public string Format( string text)
		{
			return Parse( text,0,text.Length );
		}
		/// <summary>
		/// Formats the specified text between start and end.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		public string Format( string text, int start, int end )
		{
			return Parse( text, start, end );
		}

		/// <summary>
		/// Saves the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void Save( Stream stream )
		{
			new BinaryFormatter( ).Serialize( stream, new object[] { descriptors, Delimiters, font, backColor, foreColor } );
		}

		/// <summary>
		/// Loads the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void Load( Stream stream )
		{
			stream.Seek( 0, SeekOrigin.Begin );
			object[] setup = ( object[] )new BinaryFormatter( ).Deserialize( stream );
			descriptors = ( List<HighlightDescriptor> )setup[0];
			Delimiters = ( string )setup[1];
			font = ( Font )setup[2];
			backColor = ( Color )setup[3];
			foreColor = ( Color )setup[4];
			DoChanged( );
		}

		/// <summary>
		/// Updates this instance.
		/// </summary>
		public void Update( )
		{
			DoChanged( );
		}

		/// <summary>
		/// Tables and header are rebuilt before handlers run, so handlers see the current state.
		/// </summary>
		void DoChanged( )
		{
			if ( suspend == 0 )
			{
				// Clearing the flag forces InitialiseRTF to rebuild rather than return the cached
				// header.
				rtfInitialised = false;
				InitialiseRTF( );
				if ( Changed != null )
					Changed( this, EventArgs.Empty );
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the delimiters.
		/// </summary>
		/// <value>The delimiters.</value>
		public string Delimiters { get; set; }


		Font font;
		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		/// <value>The font.</value>
		public Font Font
		{
			get { return font; }
			set
			{
				font = value;
				DoChanged( );
			}
		}
		Color backColor;
		/// <summary>
		/// Gets or sets the color of the back.
		/// </summary>
		/// <value>The color of the back.</value>
		public Color BackColor
		{
			get { return backColor; }
			set
			{
				backColor = value;
				DoChanged( );
			}
		}
		Color foreColor;
		/// <summary>
		/// Gets or sets the color of the fore.
		/// </summary>
		/// <value>The color of the fore.</value>
		public Color ForeColor
		{
			get { return foreColor; }
			set
			{
				foreColor = value;
				DoChanged( );
			}
		}

		#endregion		

		#region Array Logic

		/// <summary>
		/// Adds the specified hd.
		/// </summary>
		/// <param name="hd">The hd.</param>
		public HighlightDescriptor Add( HighlightDescriptor hd )
		{
			descriptors.Add( hd );
			DoChanged( );
			return hd;
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear( )
		{
			descriptors.Clear( );
			DoChanged( );
		}
		#endregion

		#region Internal Logic
		bool rtfInitialised = false;


		/// <summary>
		/// Initialisers the RTF.
		/// </summary>
		string InitialiseRTF( )
		{
			if ( !rtfInitialised )
			{
				int colIndex = 0;
				int fontIndex = 0;

				// clear the tables
				fonts.Clear( );
				fontTable.Clear( );
				colours.Clear( );
				colourTable.Clear( );

				// build up default font
				fonts.Add( @"{\f0\fnil\fcharset0 " + Font.Name + ";}" );
				// The default font always takes index 0, which GetDefaultFont refers to as \f0.
				fontTable.Add( Font.Name, fontIndex++ );

				// build up default colour
				colours.Add( @"\red" + ForeColor.R + @"\green" + ForeColor.G + @"\blue" + ForeColor.B + ";" );
				colours.Add( @"\red" + BackColor.R + @"\green" + BackColor.G + @"\blue" + BackColor.B + ";" );
				// Fore colour is key 0 and back colour key 1. Descriptor colours follow in
				// first-seen order, and a colour already present reuses its entry.
				colourTable.Add( ForeColor, colIndex++ );
				colourTable.Add( BackColor, colIndex++ );

				// get all the fonts and colours we'll need
				for ( int i = 0 ; i < descriptors.Count ; i++ )
				{
					HighlightDescriptor hd = descriptors[i];
					// add font to table
					if ( hd.Font != null )
						if ( fontTable.ContainsKey( hd.Font ) == false )
						{
							fonts.Add( @"{\f" + fontIndex + @"\fnil\fcharset0 " + hd.Font + ";}" );
							// Each distinct font name gets one entry. Later descriptors with the
							// same name reuse its index.
							fontTable.Add( hd.Font, fontIndex++ );
						}
					// add colour to table
					if ( colourTable.ContainsKey( hd.Color ) == false )
					{
						colours.Add( @"\red" + hd.Color.R + @"\green" + hd.Color.G + @"\blue" + hd.Color.B + ";" );
						colourTable.Add( hd.Color, colIndex++ );
					}
				}
				rtfHeader = CreateRTFHeader( );
				rtfInitialised = true;
			}
			return rtfHeader;
		}
		/// <summary>
		/// Creates the RTF header.
		/// </summary>
		string CreateRTFHeader( )
		{
			StringBuilder sb = new StringBuilder( );

			sb.Append( @"{\rtf1\fbidis\ansi\ansicpg1255\deff0\deftab420\deflang1037{\fonttbl" );
			foreach ( string f in fonts )
				sb.Append( f );
			sb.Append( @"}" + "\n" );
			sb.Append( @"{\colortbl ;" );
			foreach ( string c in colours )
				sb.Append( c );
			sb.Append( @"}" + @"\n" + @"\viewkind4\uc1\pard\ltrpar" + GetDefaultFont( ) + " " );

			return sb.ToString( );
		}

		string GetDefaultFont( )
		{
			// RTF \fs counts half-points, so a 10 pt font gives \fs20.
			return @"\f0\fs" + ( int )( Font.Size * 2 ) + @"\cf1\cb2";
		}
		string GetFont( HighlightDescriptor hd )
		{
			if ( hd == null )
				return @"\f0";
			if ( hd.Font == null || hd.Font == "" )
				return "";
			return @"\f" + fontTable[hd.Font];
		}
		string GetStyle( HighlightDescriptor hd )
		{
			string s = "";
			FontStyle fs = hd.Style;
			if ( fs.Contains( FontStyle.Bold ) )
				s += @"\b";
			if ( fs.Contains( FontStyle.Italic ) )
				s += @"\i";
			if ( fs.Contains( FontStyle.Strikeout ) )
				s += @"\strike";
			if ( fs.Contains( FontStyle.Underline ) )
				s += @"\ul";
			return s;
		}
		string GetAntiStyle( HighlightDescriptor hd )
		{
			string s = "";
			FontStyle fs = hd.Style;
			if ( fs.Contains( FontStyle.Bold ) )
				s += @"\b0";
			if ( fs.Contains( FontStyle.Italic ) )
				s += @"\i0";
			if ( fs.Contains( FontStyle.Strikeout ) )
				s += @"\strike0";
			if ( fs.Contains( FontStyle.Underline ) )
				s += @"\ul0";
			return s;
		}
		string GetColor( HighlightDescriptor hd )
		{
			// The +1 skips the empty first table entry. For example, the fore colour (key 0)
			// becomes \cf1.
			return @"\cf" + ( colourTable[hd.Color] + 1 );
		}

		/// <summary>
		/// Text outside the parsed range: reserved characters escaped as Tokenise escapes them, and
		/// newlines turned into \par.
		/// </summary>
		string Unparsed( string text )
		{
			StringBuilder sb = new StringBuilder( );
			foreach ( char c in text )
			{
				if ( IsRtfReserved( c ) )
					sb.Append( '\\' );
				sb.Append( c );
			}
			return sb.Replace( "\n", "\\par\n" ).ToString( );
		}

		bool IsRtfReserved( char val )
		{
			switch ( val )
			{
				case '\\':
				case '{':
				case '}':
					return true;
			}
			return false;
		}
		/// <summary>
		/// Tokenises the specified plain.
		/// </summary>
		/// <param name="plain">The plain.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		List<string> Tokenise( string plain, int start, int end )
		{
			List<string> tokens = new List<string>( );

			string delims = Delimiters;
			// Each buffer holds twice the range, room for a run of it all with every char escaped.
			char[] nodel = new char[2 * ( end - start )];
			int ni = 0;
			char[] del = new char[2 * ( end - start )];
			int di = 0;

			for ( int i = start ; i < end ; i++ )
			{
				if ( delims.Contains( new char[] { plain[i] } ) )
				{
					if ( ni > 0 )
					{
						tokens.Add( nodel.Slice( 0, ni ).ToStr( ) );
						ni = 0;
					}
					// add delimiter into to token;
					if ( IsRtfReserved( plain[i] ) )
						del[di++] = '\\';
					if ( di > 0 )
						if ( ( del[di - 1] != plain[i] ) || ( plain[i] == '\n' ) )
						{
							tokens.Add( del.Slice( 0, di ).ToStr( ) );
							di = 0;
						}
					del[di++] = plain[i];
				}
				else
				{
					if ( di > 0 )
					{
						tokens.Add( del.Slice( 0, di ).ToStr( ) );
						di = 0;
					}
					// add non-delimiter to token.
					if ( IsRtfReserved( plain[i] ) )
						nodel[ni++] = '\\';
					nodel[ni++] = plain[i];
				}
			}

			if ( di > 0 )
				tokens.Add( del.Slice( 0, di ).ToStr( ) );
			if ( ni > 0 )
				tokens.Add( nodel.Slice( 0, ni ).ToStr( ) );
			return tokens;
		}


		/// <summary>
		/// Parses the specified plain.
		/// </summary>
		/// <param name="plain">The plain.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		string Parse( string plain, int start, int end )
		{
			StringBuilder rtf = new StringBuilder( );

			rtf.Append( InitialiseRTF( ) );
			// Text before start is copied without highlighting, escaped, with newlines turned into
			// \par.
			rtf.Append( Unparsed( plain.Substring( 0, start ) ) );

			Stopwatch stop = new Stopwatch( );

			stop.Start( );
			List<string> tokens = Tokenise( plain, start, end );
			stop.Stop( );

			ParseState state = ParseState.Match;
			int current = -1, first = -1;
			stop.Reset( );
			// Descriptors keep match state across tokens, so it is cleared before each parse.
			for ( int km = 0 ; km < descriptors.Count ; km++ )
				descriptors[km].Reset( );
			for ( int i = 0 ; i < tokens.Count ; i++ )
			{
				switch ( state )
				{
					case ParseState.Match:
						for ( int j = 0 ; j < descriptors.Count ; j++ )
						{
							MatchResult m = descriptors[j].Match( tokens[i] );
							switch ( m )
							{
								case MatchResult.True:
									if ( current != j )
										rtf.Append( GetFont( descriptors[j] ) + GetStyle( descriptors[j] ) + GetColor( descriptors[j] ) + " " );
									current = j;
									first = i;
									if ( descriptors[j].IsSpan )
										state = ParseState.Span;
									// Setting j to the last index ends the loop after the first
									// match, so earlier descriptors take priority.
									j = descriptors.Count - 1;
									break;
								case MatchResult.Next:
									break;
								case MatchResult.False:
									if ( current != -1 )
									{
										// Returns to the default font and colours and switches off
										// the styles of the descriptor that was active.
										rtf.Append( GetDefaultFont( ) + GetAntiStyle( descriptors[current] ) + " " );
										current = -1;
									}
									break;
							}
						}
						break;

					case ParseState.Span:
						{
							MatchResult m = descriptors[current].Match( tokens[i] );
							switch ( m )
							{
								case MatchResult.Finished:
									state = ParseState.Match;
									break;
								case MatchResult.True:
									break;
								case MatchResult.False:
									current = -1;
									// When a span fails, the loop rewinds to the token that opened
									// it and matching resumes in Match state.
									i = first;
									state = ParseState.Match;
									break;
							}
							break;
						}
				}
				// Newline tokens start with '\n'. Their newlines become \par so the line breaks
				// survive in RTF.
				if ( tokens[i][0] == '\n' )
					rtf.Append( tokens[i].Replace( "\n", "\\par\n" ) );
				else
					rtf.Append( tokens[i] );
			}
			stop.Stop( );
			// Text after end is copied unhighlighted, again escaped and with newlines converted.
			rtf.Append( Unparsed( plain.Substring( end, plain.Length - end ) ) );
			return rtf.ToString( );
		}
		#endregion

		#endregion
	}
}
