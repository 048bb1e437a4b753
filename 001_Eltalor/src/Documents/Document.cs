/*
 * Manages the life cycle of one file-backed document (closed, new or open) with change tracking,
 * and leaves the actual stream work to subclasses through five abstract methods. Open, New, Save,
 * SaveAs and Close work through InternalClose, InternalSave and InternalStateChange. Apart from
 * the constructor's first assignment, State changes only inside InternalStateChange, which also
 * updates the title and the Save, SaveAs and Close enabled flags and raises the matching events.
 * The stream field is shared by these paths; when LeaveOpen is false it is held only for the
 * length of one read or write. Closing a new or open document first asks the BeforeClose handlers,
 * which can cancel, save or save-as.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Eltalor.Documents
{
	public abstract class Document : IDisposable, IComparable
	{
		/// <summary>
		/// Counter shared by all documents; each constructor takes its current value as its key and
		/// then increments it, so keys follow creation order.
		/// </summary>
		public static int UniqueKey;

		/// <summary>
		/// Identity used by Equals, GetHashCode and CompareTo; it does not change after
		/// construction.
		/// </summary>
		private int key;
		private const String DEFAULT_NEW_NAME = "new";
		/// <summary>
		/// Shown as &lt;name&gt; in the title while the document has no path; New replaces it.
		/// </summary>
		private String newName = DEFAULT_NEW_NAME;

		public Document(String path)
		{
			this.key = Document.UniqueKey++;

			State = DocumentState.Closed;
			Path = path == null ? "" : path;
			// pathTitle is set directly here, so no PathTitleChanged event is raised and
			// ShortPathTitle stays unset until the Closed transition below assigns PathTitle.
			pathTitle = FormattedPath();
			// With the last event set to Unknown, the Closed transition below runs instead of
			// being ignored as a repeat, blanking the title and disabling Save, SaveAs and Close.
			docEvent = DocEvent.Unknown;
			InternalStateChange(DocEvent.Closed);
			LeaveOpen = false;
		}

		public Document()
			: this("")
		{
		}

		// Props
		public bool LeaveOpen { get; set; }

		public DocumentState State { get; private set; }

		public bool HasChanged { get; private set; }

		public String Path
		{
			get { return path; }
			// A non-empty value is expanded with GetFullPath, so a relative name resolves against
			// the current directory and Filename becomes its last segment; null or empty clears
			// both.
			private set
			{
				if (path != value)
				{
					if (value != null && value != "")
					{
						path = System.IO.Path.GetFullPath(value);
						Filename = System.IO.Path.GetFileName(path);
					}
					else
					{
						path = "";
						Filename = "";
					}
				}
			}
		}

		public String PathTitle
		{
			get { return pathTitle; }
			private set
			{
				if (value != pathTitle)
				{
					pathTitle = value;
					// Takes the text after the last backslash: in "C:\docs\a.xml*" the last
					// backslash is at 7, giving Substring(8, 14-7-1=6) = "a.xml*". With no
					// backslash, LastIndexOf gives -1 and the whole title is kept, as with
					// "<new>".
					ShortPathTitle = pathTitle.Substring(pathTitle.LastIndexOf('\\') + 1, pathTitle.Length - pathTitle.LastIndexOf('\\') - 1);
					// raise event
					if (pathTitleChanged != null) { pathTitleChanged(this, EventArgs.Empty); }
				}

			}
		}

		public String Filename { get; private set; }

		public String ShortPathTitle { get; private set; }

		private String FormattedPath()
		{
			if (Path == "")
				return "<" + newName + ">";
			else
				return Path;
		}

		/// <summary>
		/// When true, every successful open or save is followed at once by a Changed transition, so
		/// the '*' title and an enabled Save remain; setting it while open marks the document
		/// changed immediately.
		/// </summary>
		public bool IsAlwaysChanged
		{
			get { return forceChange; }
			set
			{
				forceChange = value;
				if (value && State == DocumentState.Open)
					InternalStateChange(DocEvent.Changed);
			}
		}

		/// <summary>
		/// Closes the current document first; if BeforeClose refuses, nothing is opened and false
		/// is returned. Path is assigned only after ReadFromStream succeeds, so a failed read
		/// leaves the earlier path in place.
		/// </summary>
		public bool Open(String path)
		{
			bool success = false;

			try
			{
				success = Close();
				if (success)
				{
					stream = OpenStream(path);
					if (stream != null)
					{
						if (ReadFromStream(stream))
						{
							Path = path;
							InternalStateChange(DocEvent.Opened);
							if (forceChange)
								InternalStateChange(DocEvent.Changed);
							// Without LeaveOpen the stream is held only for the read; InternalSave
							// reopens the file at Path when saving.
							if (!LeaveOpen)
							{
								CloseStream(stream);
								stream = null;
							}
						}
						else
						{
							// State is already Closed here, so this runs InternalClose's
							// already-closed branch, which releases the stream opened above.
							Close();
							success = false;
						}
					}
					else
					{
						throw new Exception("Unable to open stream.");
					}
				}
			}
			catch (Exception ex)
			{
				Close(); // likely already closed
				throw ex;
			}

			return success;
		}

		public bool Open()
		{
			if (Path == "")
				throw (new Exception("No document specified to be opened."));

			return Open(Path);
		}

		public bool Close()
		{
			return InternalClose(false);
		}

		/// <summary>
		/// newName has to be stored before the New transition because that transition builds the
		/// title from it; the cleared Path makes Save route to SaveAs.
		/// </summary>
		public bool New(String newName)
		{
			if (Close())
			{
				Path = "";
				this.newName = newName;
				InternalStateChange(DocEvent.New);
				return true;
			}

			return false;
		}

		public bool New() { return New(DEFAULT_NEW_NAME); }

		/// <summary>
		/// A new document has no path yet, so its first save goes through SaveAs; a closed document
		/// makes InternalSave throw.
		/// </summary>
		public bool Save()
		{
			bool response = false;
			if (State != DocumentState.New)
				response = InternalSave();
			else
				response = SaveAs();
			return response;
		}

		/// <summary>
		/// The SaveAsPath handler receives the current Path and either sets a target or cancels; on
		/// cancel or an empty target nothing is written and false is returned. With no handler
		/// attached this throws.
		/// </summary>
		public bool SaveAs()
		{
			SaveAsPathEventArgs saapea = new SaveAsPathEventArgs(Path);
			bool success = false;

			try
			{
				if (saveAsPath != null)
					saveAsPath(this, saapea);
				else
					throw (new Exception("No SaveAs event handler attached."));

				if (!saapea.Cancel && saapea.Path != "")
				{
					if (stream != null) CloseStream(stream);

					// InternalSave then writes through this freshly created stream instead of
					// opening the file at Path.
					stream = CreateStream(saapea.Path);

					Path = saapea.Path;
					success = InternalSave();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return success;
		}

		/// <summary>
		/// Throws while Closed. Without LeaveOpen and with no stream, the file at Path is opened
		/// for the write; with LeaveOpen set, the stream kept from Open or SaveAs must still exist
		/// or this throws.
		/// </summary>
		private bool InternalSave()
		{
			bool success = false;

			try
			{
				if (State != DocumentState.Closed)
				{
					if (!LeaveOpen && stream == null)
					{
						stream = OpenStream(Path);
					}

					if (stream != null)
					{
						// BeforeSave is raised before every write, including those started from
						// SaveAs or from a Save chosen in BeforeClose.
						OnBeforeSave();
						if (success = WriteToStream(stream))
						{
							InternalStateChange(DocEvent.Saved);
							// Saved removes the '*' from the title; with IsAlwaysChanged the
							// document is marked changed again straight away.
							if (forceChange)
								InternalStateChange(DocEvent.Changed);
						}
						if (!LeaveOpen)
						{
							CloseStream(stream);
							stream = null;
						}
					}
					else
					{
						throw new Exception("Unable to open stream for writing.");
					}
				}
				else
				{
					throw new Exception("Document not opened or created for writing.");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return success;
		}

		/// <summary>
		/// Returns true when the document was already closed or the close went ahead, and false
		/// when OnBeforeClose refused, leaving the stream and state untouched. skipRequest bypasses
		/// the BeforeClose handlers.
		/// </summary>
		private bool InternalClose(bool skipRequest)
		{
			bool canClose = true;

			try
			{
				// if no document is open, then why not?
				if (State != DocumentState.Closed)
				{
					// The assignment keeps the handler's answer so that a refusal becomes this
					// method's result.
					if (skipRequest || (canClose = OnBeforeClose()))
					{
						if (stream != null)
						{
							CloseStream(stream);
							stream = null;
						}
						InternalStateChange(DocEvent.Closed);
					}
				}
				else
				{
					// Already closed: a stream opened by a failed Open is still closed here. This
					// re-sends Closed, but InternalStateChange ignores it when the last event was
					// also Closed.
					if (stream != null)
					{
						CloseStream(stream);
						stream = null;
					}
					InternalStateChange(DocEvent.Closed);
				}
			}
			catch (Exception ex)
			{
				// A failure while asking or closing still leaves the document Closed before the
				// exception is passed on.
				InternalStateChange(DocEvent.Closed);
				throw ex;
			}

			return canClose;
		}

		// Used to keep the event flow from running amuck
		private enum DocEvent { Unknown, Closed, InternalClosed, New, Opened, Changed, Saved }
		/// <summary>
		/// Last transition applied; InternalStateChange ignores a request equal to it.
		/// </summary>
		private DocEvent docEvent = DocEvent.Unknown;
		/// <summary>
		/// Shared by Open, SaveAs, InternalSave and InternalClose; set to null whenever no stream
		/// is held.
		/// </summary>
		private Stream stream;
		private bool forceChange = false;
		private String path;
		private String pathTitle;

		/// <summary>
		/// Each case sets the title first (raising PathTitleChanged), then the enabled flags with
		/// EnabledChanged, then State and its events; HasChanged is set last, so handlers still see
		/// its previous value. Repeated SetChanged calls raise Changed only once until some other
		/// transition comes between them.
		/// </summary>
		private void InternalStateChange(DocEvent de)
		{
			if (docEvent != de)
			{
				docEvent = de;

				switch (docEvent)
				{
					case DocEvent.Closed:
						PathTitle = "";

						IsSaveEnabled = false;
						IsSaveAsEnabled = false;
						IsCloseEnabled = false;
						OnEnabledChanged();

						State = DocumentState.Closed;
						OnStateChanged(DocumentState.Closed);
						HasChanged = false;
						OnClosed();
						break;
					case DocEvent.New:
						PathTitle = FormattedPath();

						IsSaveEnabled = true;
						IsSaveAsEnabled = true;
						IsCloseEnabled = true;
						OnEnabledChanged();

						State = DocumentState.New;
						OnStateChanged(DocumentState.New);
						HasChanged = false;
						break;
					case DocEvent.Opened:
						PathTitle = FormattedPath();

						IsSaveEnabled = false;
						IsSaveAsEnabled = true;
						IsCloseEnabled = true;
						OnEnabledChanged();

						State = DocumentState.Open;
						OnStateChanged(DocumentState.Open);
						HasChanged = false;
						break;
					case DocEvent.Saved:
						PathTitle = FormattedPath();
						// Only Save is turned off; SaveAs and Close keep their current values.
						IsSaveEnabled = false;
						OnEnabledChanged();

						State = DocumentState.Open;
						OnStateChanged(DocumentState.Open);
						OnSaved();
						HasChanged = false;
						break;
					case DocEvent.Changed:
						// State is left as it is; only the title gains '*' and Save is enabled.
						PathTitle = FormattedPath() + '*';
						IsSaveEnabled = true;
						OnEnabledChanged();
						OnChanged();
						HasChanged = true;
						break;
				}
			}
		}

		/// <summary>
		/// Open reads through OpenStream and SaveAs writes through CreateStream, while this class
		/// decides when each stream is closed.
		/// </summary>
		protected abstract void CloseStream(Stream stream);
		protected abstract Stream CreateStream(String path);
		protected abstract Stream OpenStream(String path);
		protected abstract bool WriteToStream(Stream stream);
		protected abstract bool ReadFromStream(Stream stream);

		// Events

		private StateChangeEvent stateChanged;
		/// <summary>
		/// Add and remove are synchronized on the instance; every event below follows the same
		/// pattern.
		/// </summary>
		public event StateChangeEvent StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { stateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { stateChanged -= value; }
		}

		private SaveAsPathEvent saveAsPath;
		public event SaveAsPathEvent SaveAsPath
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { saveAsPath += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { saveAsPath -= value; }
		}

		private DocumentCloseEvent beforeClose;
		public event DocumentCloseEvent BeforeClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeClose += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeClose -= value; }
		}

		private EventHandler closed;
		public event EventHandler Closed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { closed += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { closed -= value; }
		}

		private EventHandler enabledChanged;
		public event EventHandler EnabledChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { enabledChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { enabledChanged -= value; }
		}

		private EventHandler changed;
		public event EventHandler Changed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { changed += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { changed -= value; }
		}

		private EventHandler beforeSave;
		public event EventHandler BeforeSave
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeSave += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeSave -= value; }
		}

		private EventHandler saved;
		public event EventHandler Saved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { saved += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { saved -= value; }
		}

		private EventHandler pathTitleChanged;
		public event EventHandler PathTitleChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { pathTitleChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { pathTitleChanged -= value; }
		}

		// Event Handlers

		protected virtual void OnStateChanged(DocumentState state)
		{
			if (stateChanged != null) { stateChanged(this, state); }
		}

		protected virtual void OnEnabledChanged()
		{
			if (enabledChanged != null) { enabledChanged(this, EventArgs.Empty); }
		}

		protected virtual void OnChanged()
		{
			if (changed != null) { changed(this, EventArgs.Empty); }
		}

		protected virtual void OnBeforeSave()
		{
			if (beforeSave != null) { beforeSave(this, EventArgs.Empty); }
		}

		protected virtual void OnSaved()
		{
			if (saved != null) { saved(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Discard allows the close, Cancel refuses it, and Save or SaveAs allow it only if the
		/// save succeeds; any other action value returns false.
		/// </summary>
		protected virtual bool OnBeforeClose()
		{
			DocumentCloseEventArgs dcfa = new DocumentCloseEventArgs(this);
			bool response = false;

			if (beforeClose != null) { beforeClose(this, dcfa); }

			switch (dcfa.CloseAction)
			{
				case DocumentCloseAction.Discard:
					response = true;
					break;
				case DocumentCloseAction.Cancel:
					response = false;
					break;
				case DocumentCloseAction.Save:
					response = Save();
					break;
				case DocumentCloseAction.SaveAs:
					response = SaveAs();
					break;
			}

			return response;
		}

		protected virtual void OnClosed()
		{
			if (closed != null) { closed(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Ignored while Closed; otherwise marks the document changed.
		/// </summary>
		public void SetChanged()
		{
			if (State != DocumentState.Closed) { InternalStateChange(DocEvent.Changed); }
		}

		public bool IsSaveEnabled { get; private set; }

		public bool IsSaveAsEnabled { get; private set; }

		public bool IsCloseEnabled { get; private set; }

		public Object Tag { get; set; }

		public bool IsDisposed { get; private set; }

		#region IDisposable Members

		/// <summary>
		/// Close runs while the handlers are still attached, so BeforeClose can still save or
		/// cancel; the handlers are then detached and IsDisposed is set whatever Close returned.
		/// </summary>
		public virtual void Dispose()
		{
			Close();
			Tag = null;
			stateChanged = null;
			beforeClose = null;
			saveAsPath = null;
			changed = null;
			saved = null;
			closed = null;
			beforeSave = null;
			pathTitleChanged = null;
			enabledChanged = null;
			IsDisposed = true;
		}

		#endregion

		// CompareTo
		public override bool Equals(object obj) { return key == obj.GetHashCode(); }

		/// <summary>
		/// The key serves as the hash code, and Equals compares it with the other object's hash
		/// code.
		/// </summary>
		public override int GetHashCode() { return key; }

		/// <summary>
		/// Orders by creation: keys 3 and 5 give -2, so the older document sorts first.
		/// </summary>
		public int CompareTo(object obj) { return key - obj.GetHashCode(); }
	}
}
