using System;

namespace Eltalor.Documents
{
    /// <summary>
    /// Event args for document on save as event.
    /// </summary>
    public class SaveAsPathEventArgs : EventArgs
    {
        public SaveAsPathEventArgs(string path)
        {
            this.Path = path;
            this.Cancel = false;
        }

        public string Path { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Event args for document on close event. 
    /// Allow's the code-writer to view the path, short path title and it's state of a document that it closing.  
    /// The also allow's the code-writer to suggest what to do with the document about to be closed.
    /// </summary>
    public class DocumentCloseEventArgs : EventArgs
    {
        public DocumentCloseEventArgs(Document document)
        {
            this.Path = document.Path;
            this.ShortPathTitle = document.ShortPathTitle;
            this.State = document.State;
            this.HasChanged = document.HasChanged;
            this.CloseAction = DocumentCloseAction.Discard;
        }

        /// <summary>
        /// Specify a close action to indicate what should be done at time of close.
        /// </summary>
        public DocumentCloseAction CloseAction { get; set; }
        /// <summary>
        /// Get the current document state.
        /// </summary>
        public DocumentState State { get; private set; }
        /// <summary>
        /// Has the document changed.
        /// </summary>
        public bool HasChanged { get; private set; }
        /// <summary>
        /// Path to closing document.
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Short path title to closing document.
        /// </summary>
        public string ShortPathTitle { get; private set; }
    }
}
