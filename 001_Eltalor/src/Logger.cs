/*
 * Abstract logger base that turns a Notice into one line of text according to LoggerOptions and
 * hands it to the subclass's DoWrite.
 */
using System;
using System.Xml.Serialization;

namespace Eltalor
{
	public abstract class Logger : ILogger
	{
		public int Width { set; get; }
		public string Name { get; internal set; }
		public abstract void SetLoggerName(string name);

		public void Write(string info)
		{
			DoWrite(NoticeGroup.None, info);
		}

		public void Write(Notice item, string format, LoggerOptions options)
		{
			// Error notices that carry an exception ignore the caller's format and use this fixed
			// one.
			if (item.Group.Contains(NoticeGroup.Error) && item.Tag is Exception)
			{
				format = "[%g] %e";
			}

			string s;
			// Notices with no group are written as the bare message, without formatting.
			if (item.Group == NoticeGroup.None)
			{
				s = item.Message;
			}
			else
			{
				s = item.ToString(format);
			}
			if (options.Contains(LoggerOptions.RemoveCRLF))
			{
				s = s.Replace('\r', ' ').Replace('\n', ' ');
			}
			if (options.Contains(LoggerOptions.Reduce))
			{
				s = s.Reduce(Width, "...");
			}
			DoWrite(item.Group, s);
		}

		protected abstract void DoWrite(NoticeGroup type, string msg);


		public abstract void Dispose();
	}
}
