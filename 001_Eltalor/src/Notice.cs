/*
 * Represents one timestamped message with a group, an optional tag object and a debug flag, and
 * renders it as text through a small set of %-tokens. ToString with no format gives the tagged
 * exception's message when the tag is an Exception, otherwise the plain message. The static Show
 * helpers wrap an exception in an Error notice, format it and display it in a Windows Forms
 * message box.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Eltalor
{
    public class Notice
    {
        public const string EXCEPTION_FORMAT = "%e";
        /// <summary>
        /// Full form: the exception message, then the stack trace, then the inner exception
        /// message, separated by blank lines.
        /// </summary>
        public const string EXCEPTION_FORMAT_FULL = "%e\r\n\r\nStack Trace:\r\n%E\r\n\r\nInner Exception:\r\n%i";

        public Notice(string message, NoticeGroup group, object tag, bool isDebug)
        {
            // The timestamp is taken in local time at construction.
            Timestamp = DateTime.Now;
            Group = group;
            Message = message;
            Tag = tag;
            IsDebug = isDebug;
        }
        public Notice(string message)
            : this(message, NoticeGroup.General, null, false)
        { }
        public Notice(string message, NoticeGroup group)
            : this(message, group, null, false)
        { }
        public Notice(string message, NoticeGroup group, object tag)
            : this(message, group, tag, false)
        { }

        public NoticeGroup Group { get; private set; }
        public string Message { get; private set; }
        public object Tag { get; private set; }
        public bool IsDebug { get; private set; }
        public DateTime Timestamp { get; private set; }

        public override string ToString()
        {
            return ToString("");
        }
        public string ToString(string format)
        {
            if (format == "")
            {
                if (Tag is Exception)
                    return ((Exception)Tag).Message;
                else
                    return Message;
            }

            // Tokens: %m message, %e exception message, %i inner exception message, %E stack
            // trace, %t timestamp, %g group name, %o object. The last alternative matches runs of
            // literal dots, including the empty run between characters, and hands them back
            // unchanged.
            Regex values = new Regex(@"(?<msg>%m)|(?<exmsg>%e)|(?<inner>%i)|(?<exstack>%E)|(?<time>%t)|(?<type>%g)|(?<obj>%o)|(?<verbose>[.]*)");
            // Example: with group General and message "Disk full", the format "%g: %m" becomes
            // "General: Disk full".
            return values.Replace(format, m =>
                {
                    if (m.Groups["msg"].Success)
                        return Message;

                    if (m.Groups["exmsg"].Success)
                    {
                        if (Tag is Exception)
                            return ((Exception)Tag).Message;
                    }
                    else if (m.Groups["inner"].Success)
                    {
                        if (Tag is Exception)
                        {
                            if (((Exception)Tag).InnerException != null)
                                return ((Exception)Tag).InnerException.Message;
                            else
                                return "None.";
                        }
                    }
                    else if (m.Groups["exstack"].Success)
                    {
                        if (Tag is Exception)
                            return ((Exception)Tag).StackTrace;
                    }
                    else if (m.Groups["time"].Success)
                        return Timestamp.ToString("o");
                    else if (m.Groups["type"].Success)
                        return Group.ToString();
                    else if (m.Groups["verbose"].Success)
                        return m.Groups["verbose"].Value;
    
                    // Exception tokens on a notice whose tag is not an Exception, and %o, are
                    // replaced with an empty string.
                    return "";
                });
        }


        public override int GetHashCode()
        {
            // The hash follows the default text, so notices showing the same text hash alike.
            return ToString().GetHashCode();
        }


        public static void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static void Show(Exception e)
        {
            Show(e, true);
        }
        public static void Show(Exception e, bool extended)
        {
            Notice n = new Notice(e.Message, NoticeGroup.Error, e);
            // Extended output adds the stack trace and inner exception; the dialog caption is the
            // exception's full type name.
            string result = n.ToString(extended ? EXCEPTION_FORMAT_FULL : EXCEPTION_FORMAT);
            MessageBox.Show(result, e.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
