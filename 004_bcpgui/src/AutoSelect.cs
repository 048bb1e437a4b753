/*
 * A fixed-size modal dialog that offers three package destinations. After OK, the caller reads
 * Destination, which maps the checked radio button to a Dest value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace bcpgui
{
	/// <summary>
	/// Asks where a programming package goes: appended to a copy of the program, a zip or a CD
	/// image folder.
	/// </summary>
	public class AutoSelect : Form
	{
		public enum Dest
		{
			Self,
			Zip,
			CD
		}

		private RadioButton rbSelf = new RadioButton();
		private RadioButton rbZip = new RadioButton();
		private RadioButton rbCD = new RadioButton();

		public AutoSelect()
		{
			rbSelf.Text = "Self-contained program (.exe)";
			rbSelf.Location = new Point(12, 12);
			rbSelf.AutoSize = true;

			rbZip.Text = "Zip package (.zip)";
			rbZip.Location = new Point(12, 37);
			rbZip.AutoSize = true;
			// Zip starts checked, so Destination returns Zip if the user confirms without changing
			// anything.
			rbZip.Checked = true;

			rbCD.Text = "CD image folder";
			rbCD.Location = new Point(12, 62);
			rbCD.AutoSize = true;

			Button bOk = new Button();
			bOk.Text = "OK";
			bOk.DialogResult = DialogResult.OK;
			bOk.Location = new Point(94, 95);

			Button bCancel = new Button();
			bCancel.Text = "Cancel";
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.Location = new Point(175, 95);

			this.Text = "Create Loader";
			this.ClientSize = new Size(262, 130);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AcceptButton = bOk;
			this.CancelButton = bCancel;
			// The three radio buttons share this form as parent, so Windows Forms lets only one of
			// them be checked at a time.
			this.Controls.AddRange(new Control[] { rbSelf, rbZip, rbCD, bOk, bCancel });
		}

		public Dest Destination
		{
			get
			{
				if (rbSelf.Checked)
				{
					return Dest.Self;
				}

				// With Self unchecked, CD is returned only when its button is checked; any other
				// state, including none checked, yields Zip.
				return rbCD.Checked ? Dest.CD : Dest.Zip;
			}
		}
	}
}
