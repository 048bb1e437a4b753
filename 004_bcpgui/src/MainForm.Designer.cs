namespace bcpgui
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.ofdCode = new System.Windows.Forms.OpenFileDialog();
			this.sfdLoader = new System.Windows.Forms.SaveFileDialog();
			this.fbdLoader = new System.Windows.Forms.FolderBrowserDialog();
			this.tbLog = new System.Windows.Forms.TextBox();
			this.tsMain = new System.Windows.Forms.ToolStrip();
			this.tsbOpen = new System.Windows.Forms.ToolStripSplitButton();
			this.tsbDownload = new System.Windows.Forms.ToolStripSplitButton();
			this.tsbCancel = new System.Windows.Forms.ToolStripButton();
			this.tsbTools = new System.Windows.Forms.ToolStripDropDownButton();
			this.tsmCreateBundle = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmCreateLoader = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmConvertImage = new System.Windows.Forms.ToolStripMenuItem();
			this.tsbSettings = new System.Windows.Forms.ToolStripButton();
			this.gbDetails = new System.Windows.Forms.GroupBox();
			this.lblDspVersion = new System.Windows.Forms.Label();
			this.lblSourceVersion = new System.Windows.Forms.Label();
			this.lblCoreVersion = new System.Windows.Forms.Label();
			this.lblDspName = new System.Windows.Forms.Label();
			this.lblSourceName = new System.Windows.Forms.Label();
			this.lblCoreName = new System.Windows.Forms.Label();
			this.lblFilename = new System.Windows.Forms.Label();
			this.cbTarget = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbPorts = new Eltalor.IO.Forms.PortSelectorControl();
			this.bottomLogo = new System.Windows.Forms.PictureBox();
			this.msgProgressBar1 = new MsgProgressBar(this.components);
			this.tsMain.SuspendLayout();
			this.gbDetails.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bottomLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// ofdCode
			// 
			this.ofdCode.Filter = "All code files|*.bin; *.mif; *.bdl; *.cpk|Legacy binary files (*.bin)|*.bin|MIF (*.mif)|*.mif|Bundle files (*.bdl)|*.bdl|Channel pack files (*.cpk)|*.cpk";
			// 
			// tbLog
			// 
			this.tbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbLog.BackColor = System.Drawing.SystemColors.Window;
			this.tbLog.Location = new System.Drawing.Point(0, 134);
			this.tbLog.Multiline = true;
			this.tbLog.Name = "tbLog";
			this.tbLog.ReadOnly = true;
			this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbLog.Size = new System.Drawing.Size(749, 274);
			this.tbLog.TabIndex = 25;
			// 
			// tsMain
			// 
			this.tsMain.AutoSize = false;
			this.tsMain.BackColor = System.Drawing.Color.FromArgb(177, 177, 177);
			this.tsMain.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsbOpen,
				this.tsbDownload,
				this.tsbCancel,
				this.tsbTools,
				this.tsbSettings});
			this.tsMain.Location = new System.Drawing.Point(0, 0);
			this.tsMain.Name = "tsMain";
			this.tsMain.Size = new System.Drawing.Size(750, 58);
			this.tsMain.TabIndex = 27;
			// 
			// tsbOpen
			// 
			this.tsbOpen.AutoSize = false;
			this.tsbOpen.BackColor = System.Drawing.SystemColors.Control;
			this.tsbOpen.DropDownButtonWidth = 15;
			this.tsbOpen.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tsbOpen.Image = global::bcpgui.Properties.Resources.Open_Icon;
			this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Gray;
			this.tsbOpen.Name = "tsbOpen";
			this.tsbOpen.Size = new System.Drawing.Size(81, 55);
			this.tsbOpen.Text = "Select File";
			this.tsbOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbOpen.ButtonClick += new System.EventHandler(this.tsbOpen_Click);
			this.tsbOpen.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsbOpen_DropDownItemClicked);
			// 
			// tsbDownload
			// 
			this.tsbDownload.AutoSize = false;
			this.tsbDownload.DropDownButtonWidth = 15;
			this.tsbDownload.Image = global::bcpgui.Properties.Resources.Download_Icon;
			this.tsbDownload.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbDownload.Name = "tsbDownload";
			this.tsbDownload.Size = new System.Drawing.Size(81, 55);
			this.tsbDownload.Text = "Download";
			this.tsbDownload.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbDownload.ButtonClick += new System.EventHandler(this.tsbDownload_Click);
			this.tsbDownload.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsbDownload_DropDownItemClicked);
			// 
			// tsbCancel
			// 
			this.tsbCancel.AutoSize = false;
			this.tsbCancel.Image = global::bcpgui.Properties.Resources.Cancel_Icon;
			this.tsbCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCancel.Name = "tsbCancel";
			this.tsbCancel.Size = new System.Drawing.Size(81, 55);
			this.tsbCancel.Text = "Cancel";
			this.tsbCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbCancel.ToolTipText = "Cancel";
			this.tsbCancel.Click += new System.EventHandler(this.tsbCancel_Click);
			// 
			// tsbTools
			// 
			this.tsbTools.AutoSize = false;
			this.tsbTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsmCreateBundle,
				this.tsmCreateLoader,
				this.tsmConvertImage});
			this.tsbTools.Image = global::bcpgui.Properties.Resources.Tools_Icon;
			this.tsbTools.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbTools.Name = "tsbTools";
			this.tsbTools.Size = new System.Drawing.Size(81, 55);
			this.tsbTools.Text = "Tools";
			this.tsbTools.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// tsmCreateBundle
			// 
			this.tsmCreateBundle.Name = "tsmCreateBundle";
			this.tsmCreateBundle.Size = new System.Drawing.Size(152, 22);
			this.tsmCreateBundle.Text = "Create Bundle";
			this.tsmCreateBundle.Click += new System.EventHandler(this.tsmCreateBundle_Click);
			// 
			// tsmCreateLoader
			// 
			this.tsmCreateLoader.Name = "tsmCreateLoader";
			this.tsmCreateLoader.Size = new System.Drawing.Size(152, 22);
			this.tsmCreateLoader.Text = "Create Loader";
			this.tsmCreateLoader.Click += new System.EventHandler(this.tsmCreateLoader_Click);
			// 
			// tsmConvertImage
			// 
			this.tsmConvertImage.Name = "tsmConvertImage";
			this.tsmConvertImage.Size = new System.Drawing.Size(152, 22);
			this.tsmConvertImage.Text = "Convert Image";
			this.tsmConvertImage.Click += new System.EventHandler(this.tsmConvertImage_Click);
			// 
			// tsbSettings
			// 
			this.tsbSettings.AutoSize = false;
			this.tsbSettings.Image = global::bcpgui.Properties.Resources.Settings_Icon;
			this.tsbSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSettings.Name = "tsbSettings";
			this.tsbSettings.Size = new System.Drawing.Size(81, 55);
			this.tsbSettings.Text = "Settings";
			this.tsbSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbSettings.Click += new System.EventHandler(this.tsbSettings_Click);
			// 
			// gbDetails
			// 
			this.gbDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gbDetails.BackColor = System.Drawing.SystemColors.Control;
			this.gbDetails.Controls.Add(this.lblDspVersion);
			this.gbDetails.Controls.Add(this.lblSourceVersion);
			this.gbDetails.Controls.Add(this.lblCoreVersion);
			this.gbDetails.Controls.Add(this.lblDspName);
			this.gbDetails.Controls.Add(this.lblSourceName);
			this.gbDetails.Controls.Add(this.lblCoreName);
			this.gbDetails.Controls.Add(this.lblFilename);
			this.gbDetails.Controls.Add(this.cbTarget);
			this.gbDetails.Controls.Add(this.label3);
			this.gbDetails.Controls.Add(this.label1);
			this.gbDetails.Location = new System.Drawing.Point(0, 56);
			this.gbDetails.Name = "gbDetails";
			this.gbDetails.Size = new System.Drawing.Size(750, 78);
			this.gbDetails.TabIndex = 28;
			this.gbDetails.TabStop = false;
			this.gbDetails.Text = "Details";
			// 
			// lblDspVersion
			// 
			this.lblDspVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDspVersion.AutoSize = true;
			this.lblDspVersion.Location = new System.Drawing.Point(474, 56);
			this.lblDspVersion.Name = "lblDspVersion";
			this.lblDspVersion.Size = new System.Drawing.Size(28, 14);
			this.lblDspVersion.TabIndex = 34;
			this.lblDspVersion.Text = "N/A";
			// 
			// lblSourceVersion
			// 
			this.lblSourceVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSourceVersion.AutoSize = true;
			this.lblSourceVersion.Location = new System.Drawing.Point(474, 39);
			this.lblSourceVersion.Name = "lblSourceVersion";
			this.lblSourceVersion.Size = new System.Drawing.Size(28, 14);
			this.lblSourceVersion.TabIndex = 33;
			this.lblSourceVersion.Text = "N/A";
			// 
			// lblCoreVersion
			// 
			this.lblCoreVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCoreVersion.AutoSize = true;
			this.lblCoreVersion.Location = new System.Drawing.Point(474, 22);
			this.lblCoreVersion.Name = "lblCoreVersion";
			this.lblCoreVersion.Size = new System.Drawing.Size(28, 14);
			this.lblCoreVersion.TabIndex = 32;
			this.lblCoreVersion.Text = "N/A";
			// 
			// lblDspName
			// 
			this.lblDspName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDspName.AutoSize = true;
			this.lblDspName.Location = new System.Drawing.Point(436, 56);
			this.lblDspName.Name = "lblDspName";
			this.lblDspName.Size = new System.Drawing.Size(33, 14);
			this.lblDspName.TabIndex = 31;
			this.lblDspName.Text = "DSP:";
			// 
			// lblSourceName
			// 
			this.lblSourceName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSourceName.AutoSize = true;
			this.lblSourceName.Location = new System.Drawing.Point(422, 39);
			this.lblSourceName.Name = "lblSourceName";
			this.lblSourceName.Size = new System.Drawing.Size(49, 14);
			this.lblSourceName.TabIndex = 30;
			this.lblSourceName.Text = "Source:";
			// 
			// lblCoreName
			// 
			this.lblCoreName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCoreName.AutoSize = true;
			this.lblCoreName.Location = new System.Drawing.Point(436, 22);
			this.lblCoreName.Name = "lblCoreName";
			this.lblCoreName.Size = new System.Drawing.Size(36, 14);
			this.lblCoreName.TabIndex = 29;
			this.lblCoreName.Text = "Core:";
			// 
			// lblFilename
			// 
			this.lblFilename.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblFilename.AutoEllipsis = true;
			this.lblFilename.Location = new System.Drawing.Point(68, 22);
			this.lblFilename.MinimumSize = new System.Drawing.Size(0, 17);
			this.lblFilename.Name = "lblFilename";
			this.lblFilename.Size = new System.Drawing.Size(352, 19);
			this.lblFilename.TabIndex = 28;
			this.lblFilename.Text = "(None)";
			// 
			// cbTarget
			// 
			this.cbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTarget.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbTarget.FormattingEnabled = true;
			this.cbTarget.Items.AddRange(new object[] {
				"source",
				"core",
				"dsp",
				"pack",
				BUNDLE_STR});
			this.cbTarget.Location = new System.Drawing.Point(58, 43);
			this.cbTarget.Name = "cbTarget";
			this.cbTarget.Size = new System.Drawing.Size(81, 22);
			this.cbTarget.TabIndex = 8;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 47);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(39, 14);
			this.label3.TabIndex = 7;
			this.label3.Text = "Type:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(58, 14);
			this.label1.TabIndex = 1;
			this.label1.Text = "Filename:";
			// 
			// cbPorts
			// 
			this.cbPorts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbPorts.BackColor = System.Drawing.Color.FromArgb(177, 177, 177);
			this.cbPorts.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cbPorts.Location = new System.Drawing.Point(598, 6);
			this.cbPorts.Manager = null;
			this.cbPorts.MaximumSize = new System.Drawing.Size(350, 29);
			this.cbPorts.MinimumSize = new System.Drawing.Size(117, 29);
			this.cbPorts.Name = "cbPorts";
			this.cbPorts.OpenCloseVisible = false;
			this.cbPorts.Size = new System.Drawing.Size(146, 29);
			this.cbPorts.TabIndex = 27;
			// 
			// bottomLogo
			// 
			this.bottomLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bottomLogo.BackgroundImage = global::bcpgui.Properties.Resources.Footer_Sml;
			this.bottomLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.bottomLogo.Location = new System.Drawing.Point(0, 428);
			this.bottomLogo.Name = "bottomLogo";
			this.bottomLogo.Size = new System.Drawing.Size(749, 46);
			this.bottomLogo.TabIndex = 29;
			this.bottomLogo.TabStop = false;
			// 
			// msgProgressBar1
			// 
			this.msgProgressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.msgProgressBar1.BackColor = System.Drawing.SystemColors.Window;
			this.msgProgressBar1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.msgProgressBar1.Location = new System.Drawing.Point(0, 406);
			this.msgProgressBar1.Maximum = 100;
			this.msgProgressBar1.Message = "";
			this.msgProgressBar1.Minimum = 0;
			this.msgProgressBar1.Name = "msgProgressBar1";
			this.msgProgressBar1.ProgressColorEnd = System.Drawing.Color.MediumBlue;
			this.msgProgressBar1.ProgressColorStart = System.Drawing.Color.CornflowerBlue;
			this.msgProgressBar1.ShowPercentage = true;
			this.msgProgressBar1.Size = new System.Drawing.Size(749, 22);
			this.msgProgressBar1.TabIndex = 23;
			this.msgProgressBar1.Value = 0;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(750, 476);
			this.Controls.Add(this.bottomLogo);
			this.Controls.Add(this.gbDetails);
			this.Controls.Add(this.cbPorts);
			this.Controls.Add(this.tsMain);
			this.Controls.Add(this.tbLog);
			this.Controls.Add(this.msgProgressBar1);
			this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(600, 450);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Eltalor Communications Programming Utility";
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.tsMain.ResumeLayout(false);
			this.tsMain.PerformLayout();
			this.gbDetails.ResumeLayout(false);
			this.gbDetails.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.bottomLogo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.OpenFileDialog ofdCode;
		private System.Windows.Forms.SaveFileDialog sfdLoader;
		private System.Windows.Forms.FolderBrowserDialog fbdLoader;
		private MsgProgressBar msgProgressBar1;
		private System.Windows.Forms.TextBox tbLog;
		private System.Windows.Forms.ToolStrip tsMain;
		private System.Windows.Forms.ToolStripButton tsbSettings;
		private System.Windows.Forms.ToolStripSplitButton tsbDownload;
		private System.Windows.Forms.ToolStripButton tsbCancel;
		private System.Windows.Forms.ToolStripSplitButton tsbOpen;
		private System.Windows.Forms.GroupBox gbDetails;
		private Eltalor.IO.Forms.PortSelectorControl cbPorts;
		private System.Windows.Forms.ComboBox cbTarget;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblFilename;
		private System.Windows.Forms.Label lblDspName;
		private System.Windows.Forms.Label lblSourceName;
		private System.Windows.Forms.Label lblCoreName;
		private System.Windows.Forms.Label lblCoreVersion;
		private System.Windows.Forms.Label lblDspVersion;
		private System.Windows.Forms.Label lblSourceVersion;
		private System.Windows.Forms.ToolStripDropDownButton tsbTools;
		private System.Windows.Forms.ToolStripMenuItem tsmCreateBundle;
		private System.Windows.Forms.ToolStripMenuItem tsmCreateLoader;
		private System.Windows.Forms.ToolStripMenuItem tsmConvertImage;
		private System.Windows.Forms.PictureBox bottomLogo;
	}
}
