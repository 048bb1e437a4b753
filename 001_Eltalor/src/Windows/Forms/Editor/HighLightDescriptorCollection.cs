using System;
using System.Collections;
using System.Collections.Generic;

namespace Eltalor.Windows.Forms.Editor
{
	/// <summary>
	/// Wraps an untyped list of highlight rules and raises Changed after each mutating call, unless
	/// an update is open between BeginUpdate and EndUpdate.
	/// </summary>
	public class HighLightDescriptorCollection
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="HighLightDescriptorCollection"/> class.
		/// </summary>
		internal HighLightDescriptorCollection( )
		{
		}
		#endregion

		#region Event Handling, Update
		/// <summary>
		/// Occurs when [changed].
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// True between BeginUpdate and EndUpdate. While it is set, mutations raise no Changed.
		/// </summary>
		bool suspend;

		/// <summary>
		/// Begins the update.
		/// </summary>
		public void BeginUpdate( )
		{
			suspend = true;
		}
		/// <summary>
		/// Ends the update.
		/// </summary>
		public void EndUpdate( )
		{
			// The flag is cleared before DoChanged so the single notice for the whole batch goes
			// out.
			suspend = false;
			DoChanged( );
		}
		private void DoChanged( )
		{
			// Changed fires only when there are subscribers and no update is open.
			if ( ( Changed != null ) && ( suspend == false ) )
				Changed( this, EventArgs.Empty );
		}
		#endregion

		#region HighLightDescriptor Collection Logic

		/// <summary>
		/// The _inner list.
		/// </summary>
		private ArrayList mInnerList = new ArrayList( );
		
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="c">The c.</param>
		public void AddRange( ICollection c )
		{
			// The whole range produces one notice, not one per item.
			mInnerList.AddRange(c);
			DoChanged( );
			
		}


		/// <summary>
		/// Gets a value indicating whether this instance is read only.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadOnly
		{
			get { return mInnerList.IsReadOnly; }
		}
		/// <summary>
		/// Sets or gets the <see cref="HighlightDescriptor"/> at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		public HighlightDescriptor this[ int index ]
		{
			// AddRange accepts any objects, so this cast throws InvalidCastException if a
			// non-HighlightDescriptor was added that way.
			get { return ( ( HighlightDescriptor )mInnerList[index] ); }
			set
			{
				mInnerList[index] = value;
				DoChanged( );
			}
		}

		/// <summary>
		/// Removes at.
		/// </summary>
		/// <param name="index">The index.</param>
		public void RemoveAt( int index )
		{
			mInnerList.RemoveAt( index );
			DoChanged( );		
		}
		/// <summary>
		/// Inserts the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		public void Insert( int index, HighlightDescriptor value )
		{
			mInnerList.Insert( index, value );
			DoChanged( );		
		}
		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove( HighlightDescriptor value )
		{
			// Changed is raised even when the value was not in the list.
			mInnerList.Remove( value );
			DoChanged( );		
		}
		/// <summary>
		/// Determines whether [contains] [the specified value].
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// 	<c>true</c> if [contains] [the specified value]; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains( HighlightDescriptor value )
		{
			return mInnerList.Contains( value );		
		}
		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear( )
		{
			mInnerList.Clear( );
			DoChanged( );		
		}
		/// <summary>
		/// Indexes the of.
		/// </summary>
		/// <param name="value">The value.</param>
		public int IndexOf( HighlightDescriptor value )
		{
			return mInnerList.IndexOf( value );
		}
		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Add( HighlightDescriptor value )
		{
			int index = mInnerList.Add( value );
			DoChanged( );
			return index;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is fixed size.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is fixed size; otherwise, <c>false</c>.
		/// </value>
		public bool IsFixedSize
		{
			get { return mInnerList.IsFixedSize; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is synchronized.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
		/// </value>
		public bool IsSynchronized
		{
			get { return mInnerList.IsSynchronized; }
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return mInnerList.Count; }
		}

		/// <summary>
		/// Copies to.
		/// </summary>
		/// <param name="array">The array.</param>
		/// <param name="index">The index.</param>
		public void CopyTo( Array array, int index )
		{
			mInnerList.CopyTo( array, index );
		}
		/// <summary>
		/// Gets the sync root.
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot
		{
			get { return mInnerList.SyncRoot; }
		}

		/// <summary>
		/// Gets the <see cref="T:System.Collections.IEnumerator"></see> that can iterate through the collection.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return mInnerList.GetEnumerator( );
		}

		#endregion
	}
}
