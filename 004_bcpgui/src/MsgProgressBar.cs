/*
 * A custom-drawn bar: each property setter stores its value and calls Invalidate, and OnPaint then
 * derives the filled width and the optional percentage from minimum, maximum and current. The
 * styles set in the constructor route all painting through OnPaint, double-buffered and redrawn on
 * resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace bcpgui
{
	/// <summary>
	/// Progress bar filled with a gradient from ProgressColorStart to ProgressColorEnd, with the
	/// message and, when ShowPercentage is set, the percentage written over it.
	/// </summary>
	public class MsgProgressBar : Control
	{
		private int minimum = 0;
		private int maximum = 100;
		private int current = 0;
		private string message = "";
		private bool showPercentage;
		private Color progressColorStart = Color.CornflowerBlue;
		private Color progressColorEnd = Color.MediumBlue;

		public MsgProgressBar(IContainer container)
		{
			container.Add(this);

			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public int Minimum
		{
			get { return minimum; }
			set { minimum = value; Invalidate(); }
		}

		public int Maximum
		{
			get { return maximum; }
			set { maximum = value; Invalidate(); }
		}

		public int Value
		{
			get { return current; }
			set { current = value; Invalidate(); }
		}

		public string Message
		{
			get { return message; }
			set { message = value; Invalidate(); }
		}

		public bool ShowPercentage
		{
			get { return showPercentage; }
			set { showPercentage = value; Invalidate(); }
		}

		public Color ProgressColorStart
		{
			get { return progressColorStart; }
			set { progressColorStart = value; Invalidate(); }
		}

		public Color ProgressColorEnd
		{
			get { return progressColorEnd; }
			set { progressColorEnd = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Fraction done: minimum 0, maximum 200 and value 50 give 0.25, so a bar 400 pixels
			// wide fills 100 of them. An empty or inverted range gives 0.
			float part = maximum > minimum ? (float)(current - minimum) / (maximum - minimum) : 0;
			int width = (int)(ClientSize.Width * part);

			// Skips the fill when there is nothing to fill or the height is 0; LinearGradientBrush
			// rejects a rectangle with zero height.
			if (width > 0 && ClientSize.Height > 0)
			{
				// The gradient spans the whole control, so a partial fill shows only its
				// start-colour end.
				using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle,
					progressColorStart, progressColorEnd, LinearGradientMode.Horizontal))
				{
					e.Graphics.FillRectangle(brush, 0, 0, width, ClientSize.Height);
				}
			}

			string text = message;
			if (showPercentage)
			{
				// The space goes in only after a non-empty message: "Erasing" at 0.456 gives
				// "Erasing 45%", and an empty message gives "45%". The cast truncates.
				text += (text == "" ? "" : " ") + (int)(part * 100) + "%";
			}

			TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
