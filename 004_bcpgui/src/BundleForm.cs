/*
 * Lets the user pick image files, keeps each accepted one in a BundleProvider and lists it in a
 * list box, then exports the provider to a chosen file. Add, Clear and Save all act on the same
 * provider field. A row reaches the list only after the provider has taken its file, and Clear
 * empties both, so the list and the bundle stay in step.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Eltalor.Boot;
using Eltalor.Boot.Providers;

namespace bcpgui
{
	/// <summary>
	/// Builds a bundle (.bdl) from the image files the user adds and saves it where the user says.
	/// </summary>
	public class BundleForm : Form
	{
		/// <summary>
		/// Held for the life of the form, so files from several Add rounds accumulate into one
		/// bundle, with saves possible in between, until Clear.
		/// </summary>
		private BundleProvider bundle = new BundleProvider(null);

		private ListBox lbFiles = new ListBox();
		private OpenFileDialog ofdImage = new OpenFileDialog();
		private SaveFileDialog sfdBundle = new SaveFileDialog();

		public BundleForm()
		{
			ofdImage.Filter = "Image files|*.bin; *.mif|Legacy binary files (*.bin)|*.bin|MIF (*.mif)|*.mif";
			ofdImage.Multiselect = true;

			sfdBundle.Filter = "Bundle files (*.bdl)|*.bdl";
			sfdBundle.FileName = "bundle.bdl";

			lbFiles.BackColor = SystemColors.Window;
			lbFiles.Location = new Point(12, 12);
			lbFiles.Size = new Size(420, 150);
			lbFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			Button bAdd = new Button();
			bAdd.Text = "Add...";
			bAdd.Location = new Point(12, 172);
			bAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			bAdd.Click += new EventHandler(bAdd_Click);

			Button bClear = new Button();
			bClear.Text = "Clear";
			bClear.Location = new Point(93, 172);
			bClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			bClear.Click += new EventHandler(bClear_Click);

			Button bSave = new Button();
			bSave.Text = "Save...";
			bSave.Location = new Point(276, 172);
			bSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bSave.Click += new EventHandler(bSave_Click);

			Button bClose = new Button();
			bClose.Text = "Close";
			bClose.DialogResult = DialogResult.Cancel;
			bClose.Location = new Point(357, 172);
			bClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.Text = "Create Bundle";
			this.ClientSize = new Size(444, 207);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.CancelButton = bClose;
			this.Controls.AddRange(new Control[] { lbFiles, bAdd, bClear, bSave, bClose });
		}

		/// <summary>
		/// Handles each selected file on its own. A file whose type lookup or Add throws is
		/// reported in a message box and skipped, and the remaining files are still processed.
		/// </summary>
		private void AddFiles(string[] files)
		{
			foreach (string file in files)
			{
				try
				{
					PType type = ProviderFactory.GetFullType(file);

					bundle.Add(type, file);
					// The row shows type.Name, not the path. It is added after bundle.Add, so a
					// rejected file leaves no row.
					lbFiles.Items.Add(type.Name);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Create Bundle", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void SaveBundle(string path)
		{
			// FileMode.Create replaces any existing file, and the using block closes the stream
			// before the success message appears.
			using (FileStream outStream = new FileStream(path, FileMode.Create))
			{
				bundle.Export(outStream);
			}

			MessageBox.Show("Bundle created: " + path, "Create Bundle", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void bAdd_Click(object sender, EventArgs e)
		{
			if (ofdImage.ShowDialog() == DialogResult.OK)
			{
				AddFiles(ofdImage.FileNames);
			}
		}

		private void bClear_Click(object sender, EventArgs e)
		{
			bundle.Clear();
			lbFiles.Items.Clear();
		}

		private void bSave_Click(object sender, EventArgs e)
		{
			if (sfdBundle.ShowDialog() == DialogResult.OK)
			{
				SaveBundle(sfdBundle.FileName);
			}
		}
	}
}
