using System;
using System.Collections.Generic;

using Eltalor.Collections;


namespace Eltalor.Documents
{
	/// <summary>
	/// Keeps the set of open documents, which one is active and a stack of previously active ones,
	/// and re-raises each document's events as its own.
	/// </summary>
	public class DocumentManager
	{
		#region events

		public event EventHandler ActiveDocumentChanged;
		public event EventHandler EnabledChanged;

		#region document events

		public event StateChangeEvent DocumentStateChanged;
		public event SaveAsPathEvent DocumentSaveAsPath;
		public event DocumentCloseEvent DocumentBeforeClose;
		public event EventHandler DocumentClosed;
		public event EventHandler DocumentEnabledChanged;
		public event EventHandler DocumentChanged;
		public event EventHandler DocumentBeforeSave;
		public event EventHandler DocumentSaved;
		public event EventHandler DocumentPathTitleChanged;

		#endregion

		#endregion

		private Document activeDocument;
		private bool isSaveAllEnabled;
		private bool isCloseAllEnabled;
		private bool isCloseAllButActiveEnabled;
		/// <summary>
		/// Every managed document is in this list; Activate refuses any document not in it.
		/// </summary>
		private SortedList<Document> documents = new SortedList<Document>();
		/// <summary>
		/// Holds documents that were active before, most recent on top; entries can go stale after
		/// a close, so PopFromStack skips disposed ones and the one closing.
		/// </summary>
		private Stack<Document> accessStack = new Stack<Document>();

		public DocumentManager()
		{
			// Runs through Activate, so ActiveDocumentChanged can fire here, but no handler can be
			// attached yet.
			ActiveDocument = null;
		}

		/// <summary>
		/// get the tag object associated with a document.
		/// </summary>
		/// <param name="key">The document whose tag is being referenced.</param>
		/// <returns>the tag, or null if the document is not managed.</returns>
		public object this[Document key]
		{
			get
			{
				if (documents.Contains(key))
					return documents[key].Tag;
				else
					return null;
			}
		}

		/// <summary>
		/// The currently active document.
		/// </summary>
		public Document ActiveDocument
		{
			get { return activeDocument; }
			set { Activate(value); }
		}

		/// <summary>
		/// The tag object of the currently active document.
		/// </summary>
		public object ActiveObject
		{
			get
			{
				// The active document is always managed, because Activate throws for any other
				// one.
				if (ActiveDocument != null)
					return documents[ActiveDocument].Tag;
				else
					return null;
			}
		}

		public bool IsSaveAllEnabled
		{
			get { return isSaveAllEnabled; }
			set
			{
				if (value != isSaveAllEnabled)
				{
					isSaveAllEnabled = value;
					OnEnabledChanged();
				}
			}
		}

		public bool IsCloseAllEnabled
		{
			get { return isCloseAllEnabled; }
			private set
			{
				if (value != isCloseAllEnabled)
				{
					isCloseAllEnabled = value;
					OnEnabledChanged();
				}
			}
		}

		public bool IsCloseAllButActiveEnabled
		{
			get { return isCloseAllButActiveEnabled; }
			private set
			{
				if (value != isCloseAllButActiveEnabled)
				{
					isCloseAllButActiveEnabled = value;
					OnEnabledChanged();
				}
			}
		}

		private void AddDocumentEvents(Document document)
		{
			document.Closed += new EventHandler(document_Closed);
			document.BeforeClose += new DocumentCloseEvent(document_BeforeClose);
			document.BeforeSave += new EventHandler(document_BeforeSave);
			document.Changed += new EventHandler(document_Changed);
			document.EnabledChanged += new EventHandler(document_EnabledChanged);
			document.PathTitleChanged += new EventHandler(document_PathTitleChanged);
			document.SaveAsPath += new SaveAsPathEvent(document_SaveAsPath);
			document.Saved += new EventHandler(document_Saved);
			document.StateChanged += new StateChangeEvent(document_StateChanged);

			// Runs after the document is added, so a count of 1 means this is the first open
			// document and the bulk save and close actions just became meaningful.
			if (documents.Count == 1)
			{
				IsCloseAllEnabled = true;
				IsSaveAllEnabled = true;
			}
			// "Close all but active" only makes sense once a second document exists.
			if (documents.Count > 1)
			{
				IsCloseAllButActiveEnabled = true;
			}
		}

		private void RemoveDocumentEvents(Document document)
		{
			// A new delegate over the same target and method compares equal, so this removes the
			// handler added earlier.
			document.Closed -= new EventHandler(document_Closed);
			document.BeforeClose -= new DocumentCloseEvent(document_BeforeClose);
			document.BeforeSave -= new EventHandler(document_BeforeSave);
			document.Changed -= new EventHandler(document_Changed);
			document.EnabledChanged -= new EventHandler(document_EnabledChanged);
			document.PathTitleChanged -= new EventHandler(document_PathTitleChanged);
			document.SaveAsPath -= new SaveAsPathEvent(document_SaveAsPath);
			document.Saved -= new EventHandler(document_Saved);
			document.StateChanged -= new StateChangeEvent(document_StateChanged);
		}

		/// <summary>
		/// create a new document.
		/// </summary>
		/// <typeparam name="docT">A type of document to create.</typeparam>
		/// <param name="newName">The name of the new document.</param>
		/// <returns>The newly created document.  If the user does not want to create a new document, the return value may be null.</returns>
		public Document New<docT>(string newName)
			where docT : Document, new()
		{
			docT doc = new docT();

			if (doc.New(newName))
			{
				// The document is added before AddDocumentEvents because the enable flags there
				// depend on the new count.
				documents.Add(doc);
				AddDocumentEvents(doc);
				ActiveDocument = doc;
				return doc;
			}
			else
			{
				// A document whose New returned false is never added, so it is disposed here.
				doc.Dispose();
				return null;
			}
		}

		/// <summary>
		/// Open an existing document.  If a document is already open with the specified path, that document becomes the active document even if the path string uses different case or path syntax.
		/// </summary>
		/// <typeparam name="docT">The type of document to open.</typeparam>
		/// <param name="path">full path to the openned document.</param>
		/// <returns>The newly opened document.  If the user does not want to open a new document, the return value will be null.</returns>
		public Document Open<docT>(string path)
			where docT : Document, new()
		{
			Document doc = FindDocument(path);
			if (doc == null)
			{
				docT newDoc = new docT();
				if (newDoc.Open(path))
				{
					documents.Add(newDoc);
					AddDocumentEvents(newDoc);
					ActiveDocument = newDoc;
					return newDoc;
				}
				else
				{
					newDoc.Dispose();
				}
			}
			else
			{
				// A document already open for this path is only activated, and null is still
				// returned, so a null result does not always mean nothing happened.
				ActiveDocument = doc;
			}

			return null;
		}

		private Document FindDocument(string path)
		{
			// Normalizes relative and dotted forms before the comparison; the string compare below
			// is still case-sensitive.
			string fullPath = System.IO.Path.GetFullPath(path);

			foreach (Document doc in documents)
			{
				if (doc.Path == fullPath)
					return doc;
			}

			return null;
		}

		/// <summary>
		/// Save all documents.
		/// </summary>
		public void SaveAll()
		{
			// Copied first so that handlers raised during Save can change the list without
			// breaking the loop.
			Document[] docs = documents.ToArray();

			foreach (Document doc in docs)
			{
				doc.Save();
			}
		}

		/// <summary>
		/// close all open documents. This operation may not succeed if the user is asked to give a new name for an unsaved document, or to save a changed document, and then cancels that action.
		/// </summary>
		/// <returns>true if all documents were closed.  False if the operation was cancelled before all documents could be closed.</returns>
		public bool CloseAll()
		{
			// Copied because each successful Close raises Closed, and document_Closed removes that
			// document from the list.
			Document[] docs = documents.ToArray();
			bool closeVal = true;

			foreach (Document doc in docs)
			{
				// Stops at the first document whose close is cancelled; documents closed before it
				// stay closed.
				closeVal = doc.Close();
				if (!closeVal)
					break;
			}

			if (closeVal)
			{
				// Only cleared when every document closed; on a cancel the active document comes
				// from document_Closed.
				accessStack.Clear();
				ActiveDocument = null;
			}

			return closeVal;
		}

		public bool CloseAllButActive()
		{
			Document[] docs = documents.ToArray();
			Document activeDoc = ActiveDocument;
			bool closeVal = true;

			foreach (Document doc in docs)
			{
				if (doc != activeDoc)
				{
					closeVal = doc.Close();
					if (!closeVal)
						break;
				}
			}

			// Sets the original document again, which raises ActiveDocumentChanged.
			if (closeVal)
				ActiveDocument = activeDoc;

			return closeVal;
		}

		/// <summary>
		/// Returns the most recently active document that is not disposed or closing, or null if
		/// the stack runs out.
		/// </summary>
		private Document PopFromStack(Document closing)
		{
			Document doc = null;
			if (accessStack.Count > 0)
			{
				do
				{
					doc = accessStack.Pop();
				}
				while ((doc.IsDisposed || doc == closing) && accessStack.Count > 0);

				// The loop can also end on an empty stack while holding a disposed or the closing
				// document, so it is checked again.
				if (doc.IsDisposed || doc == closing)
					return null;
			}
			return doc;
		}

		private void Activate(Document document)
		{
			if (document != null)
			{
				if (!documents.Contains(document))
					throw new Exception("Document is not managed.");
				// The previous document is pushed so that closing the new one can fall back to it.
				if (activeDocument != null && activeDocument != document)
					accessStack.Push(activeDocument);
				activeDocument = document;
			}
			else
			{
				activeDocument = null;
			}
			OnActiveDocumentChanged();
		}

		private void OnActiveDocumentChanged()
		{
			if (ActiveDocumentChanged != null)
				ActiveDocumentChanged(this, EventArgs.Empty);
		}

		private void OnEnabledChanged()
		{
			if (EnabledChanged != null)
				EnabledChanged(this, EventArgs.Empty);
		}

		private void document_Closed(object sender, EventArgs e)
		{
			// The next active document is chosen before this one is removed and disposed, while
			// the stack is still as it was.
			if (ActiveDocument == (Document)sender)
			{
				ActiveDocument = PopFromStack((Document)sender);
			}

			RemoveDocumentEvents((Document)sender);
			documents.Remove((Document)sender);
			if (DocumentClosed != null)
				DocumentClosed(sender, e);
			((Document)sender).Dispose();

			if (documents.Count <= 1)
			{
				IsCloseAllButActiveEnabled = false;
				// With at most one document left there is nothing to go back to.
				accessStack.Clear();
			}

			if (documents.Count == 0)
			{
				IsCloseAllEnabled = false;
				IsSaveAllEnabled = false;
				accessStack.Clear();
			}
		}

		private void document_StateChanged(object sender, DocumentState state)
		{
			if (DocumentStateChanged != null)
				DocumentStateChanged(sender, state);
		}

		private void document_Saved(object sender, EventArgs e)
		{
			if (DocumentSaved != null)
				DocumentSaved(sender, e);
		}

		private void document_SaveAsPath(object sender, SaveAsPathEventArgs e)
		{
			if (DocumentSaveAsPath != null)
				DocumentSaveAsPath(sender, e);
		}

		private void document_PathTitleChanged(object sender, EventArgs e)
		{
			if (DocumentPathTitleChanged != null)
				DocumentPathTitleChanged(sender, e);
		}

		private void document_EnabledChanged(object sender, EventArgs e)
		{
			if (DocumentEnabledChanged != null)
				DocumentEnabledChanged(sender, e);
		}

		private void document_Changed(object sender, EventArgs e)
		{
			if (DocumentChanged != null)
				DocumentChanged(sender, e);
		}

		private void document_BeforeSave(object sender, EventArgs e)
		{
			if (DocumentBeforeSave != null)
				DocumentBeforeSave(sender, e);
		}

		private void document_BeforeClose(object sender, DocumentCloseEventArgs e)
		{
			if (DocumentBeforeClose != null)
				DocumentBeforeClose(sender, e);
		}
	}
}
