using System;
using System.Drawing;
using System.Windows.Forms;

namespace bcpgui
{
	/// <summary>
	/// Settings dialog: edits the connection rate and the fast-load flag of the CommsRate it is
	/// built with; OK writes the choice back into that same object.
	/// </summary>
	public class PropertyPopup : Form
	{
		private MainForm.CommsRate commsRate;

		private ComboBox cbRate = new ComboBox();
		private CheckBox chkFastLoad = new CheckBox();
		private Button bOk = new Button();
		private Button bCancel = new Button();

		public PropertyPopup(MainForm.CommsRate commsRate)
		{
			this.commsRate = commsRate;

			Label lblRate = new Label();
			lblRate.Text = "Connection rate:";
			lblRate.Location = new Point(12, 15);
			lblRate.AutoSize = true;

			cbRate.DropDownStyle = ComboBoxStyle.DropDownList;
			cbRate.Items.AddRange(new object[] { "Auto", "9600", "115200" });
			cbRate.Location = new Point(120, 12);
			cbRate.Size = new Size(100, 22);

			chkFastLoad.Text = "Fast load";
			chkFastLoad.Location = new Point(12, 45);
			chkFastLoad.AutoSize = true;

			bOk.Text = "OK";
			bOk.DialogResult = DialogResult.OK;
			bOk.Location = new Point(64, 80);
			bOk.Click += new EventHandler(bOk_Click);

			bCancel.Text = "Cancel";
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.Location = new Point(145, 80);

			this.Text = "Settings";
			this.ClientSize = new Size(232, 115);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AcceptButton = bOk;
			this.CancelButton = bCancel;
			this.Controls.AddRange(new Control[] { lblRate, cbRate, chkFastLoad, bOk, bCancel });
			this.Shown += new EventHandler(PropertyPopup_Shown);
		}

		private void PropertyPopup_Shown(object sender, EventArgs e)
		{
			// The dialog is kept and shown again, so it shows the current values each time.
			cbRate.SelectedIndex = (int)commsRate.ConnectionRate;
			chkFastLoad.Checked = commsRate.FastLoad;
		}

		private void bOk_Click(object sender, EventArgs e)
		{
			commsRate.ConnectionRate = (MainForm.Rate)cbRate.SelectedIndex;
			commsRate.FastLoad = chkFastLoad.Checked;
		}
	}
}
