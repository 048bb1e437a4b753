/*
 * Provider that loads a channel pack document from the file named in its PType instead of from the
 * stream it is handed. Fill closes the given stream, opens a StdPackDocument at the path taken
 * from FullName, keeps its Pack for the Pack property and closes the document. Export always
 * throws.
 */
using System;
using System.IO;
using Eltalor.Data.B2050;
using Eltalor.Documents.Specialized;

namespace Eltalor.Boot.Providers
{
    public class ChannelPackProvider : FileProvider
    {
        private StdChannelPack pack;

        public ChannelPackProvider(PType ptype)
            : base(ptype)
        {
        }

        public override void Fill(System.IO.Stream stream)
        {
            // The text before the first ';' is the file path only when the PType was built with
            // absolute set; otherwise this segment is the type text and the document open uses
            // that text as a path.
            String fn = base.PType.FullName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)[0];

            // The supplied stream is closed unread; the document reopens the file by name.
            stream.Close();
            
            StdPackDocument doc = new StdPackDocument(fn);
            doc.Open();
            pack = doc.Pack;
            doc.Close();
        }

        /// <summary>
        /// Null until Fill has run.
        /// </summary>
        public StdChannelPack Pack { get { return pack; } }

        public override void Export(Stream stream)
        {
            // Export always throws, so this provider can only be read.
            throw new Exception("Exporting to stream is not supported.");
        }
    }

}
