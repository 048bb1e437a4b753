/*
 * MainForm is the main window of a firmware programming utility. It keeps a recent-file list in
 * step with the Open button's drop-down, reads each chosen file's type and versions, and downloads
 * it through the selected port. A Loader's MonitoredWorker does the download, and a
 * GeneralFollower on a timer pump reports its progress back into the log and progress bar.
 * Settings are saved to XML in the common application data folder. The form can also build
 * programming packages, each an auto file plus an image, as a self-extending exe, a zip or a CD
 * folder; a package found at startup locks the window to its image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using Eltalor;
using Eltalor.Boot;
using Eltalor.Boot.Providers;
using Eltalor.Windows;
using Eltalor.IO;
using Eltalor.IO.Ports;
using Eltalor.Threading;

namespace bcpgui
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Also one of cbTarget's items, so setting SelectedItem to it selects the bundle entry.
		/// </summary>
		const string BUNDLE_STR = "bundle";
		/// <summary>
		/// Subfolder holding the auto file and image copy; the package writer and reader both name
		/// the image relative to the program folder through it.
		/// </summary>
		const string LOAD_DIR  = ".load";
		const string AUTO_HEADER = "bcpgui";
		const string PACK_NAME = "packages";
		const string RESOURCE_DIR = "";

		/// <summary>
		/// DownloadFirmware parses the baud from the member name after its underscore, e.g. _115200
		/// gives 115200; Auto leaves the protocol's own rates.
		/// </summary>
		public enum Rate
		{
			Auto,
			_9600,
			_115200,
		}

		/// <summary>
		/// One instance is shared by the form and the PropertyPopup it is handed to, so changes
		/// made in the popup are seen by DownloadFirmware and saved on close.
		/// </summary>
		public class CommsRate
		{
			public Rate ConnectionRate
			{
				get;
				set;
			}

			public bool FastLoad
			{
				get;
				set;
			}
		}

		/// <summary>
		/// One entry per item of tsbOpen's drop-down, at the same index, holding the rate and
		/// target to restore when that file is chosen.
		/// </summary>
		[Serializable]
		[Persistable]
		public class RecentItem
		{
			public string Path;
			public Rate ConnectRate;
			public string Target;
		}

		/// <summary>
		/// Saved and loaded under the "Settings" key by SavePersistSettings and LoadSettings.
		/// </summary>
		[Persistable]
		public class AutoSettings
		{
			public string Target;
			public string Port;
			public bool FastLoad;
			public Rate ConnectRate;
			public bool IsExpandedRight;
			public bool IsExpandedBottom;
			public RecentItem[] RecentList;

			/// <summary>
			/// The constructor builds one with defaults and an empty RecentList before LoadSettings
			/// reads the saved values into it.
			/// </summary>
			public AutoSettings(string filename, string target, string port, bool fastLoad, Rate connectRate, bool isExpandedRight, bool isExpandedBottom)
			{
				RecentList = new RecentItem[0];
				Target = target;
				Port = port;
				FastLoad = fastLoad;
				ConnectRate = connectRate;
				IsExpandedRight = isExpandedRight;
				IsExpandedBottom = isExpandedBottom;
			}
		}

		/// <summary>
		/// Name of the auto file inside LOAD_DIR, both when a package is read and when one is
		/// built.
		/// </summary>
		private string autoFile = "autofile.xml";
		/// <summary>
		/// Turned into a full path under the common application data folder by the constructor.
		/// </summary>
		private string settingsFile = "bcpgui.xml";
		private Settings settings = new Settings();

		private AutoSettings settingsData;
		/// <summary>
		/// Drives progressMonitor's events; portManagerTimer is handed to the PortManager instead.
		/// </summary>
		private TimerEventPump timerEventPump = new TimerEventPump(true);
		private GeneralFollower progressMonitor;
		private TimerEventPump portManagerTimer = new TimerEventPump(true);
		/// <summary>
		/// The running download's worker, set by DownloadFirmware and cleared when
		/// follower_Progress sees it cancelled or finished; tsbCancel_Click does nothing while it
		/// is null.
		/// </summary>
		private MonitoredWorker mw;
		private NoticeLogger guiMessageLogger = new NoticeLogger();

		private CommsRate commsRate;

		/// <summary>
		/// SetState's current mode; the two flags keep the enabled states of cbTarget and tsbOpen
		/// from before a download so they can be restored afterwards.
		/// </summary>
		private bool isEnabled = true;
		private bool cbTargetState;
		private bool tsbOpenState;

		private PropertyPopup propertyPop;

		/// <summary>
		/// Index into recentItems of the loaded file; stays -1 until FileSelected finds an existing
		/// file.
		/// </summary>
		private int currentFileIndex = -1;
		/// <summary>
		/// Newest first, and kept the same length and order as tsbOpen.DropDown.Items, since both
		/// are indexed with the same number.
		/// </summary>
		private	List<RecentItem> recentItems = new List<RecentItem>();

		/// <summary>
		/// Setup order matters: settings load before the command-line file or package is added,
		/// FileSelected(0) then shows the newest entry, and only after the follower exists may a
		/// download start.
		/// </summary>
		public MainForm(string[] args)
		{
			InitializeComponent();

			settingsFile = Application.CommonAppDataPath + System.IO.Path.DirectorySeparatorChar + "".ToPath() +
				System.IO.Path.DirectorySeparatorChar + settingsFile;

			// The settings folder is created here so that Persist on close has somewhere to write.
			if (!Directory.Exists(Path.GetDirectoryName(settingsFile)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
			}

			commsRate = new CommsRate();

			this.Text = FormatFormTitle();

			//************************************
			// Register known port to comm port selector
			//************************************

			// Register known ports
			PortManager manager = new PortManager(portManagerTimer);
			manager.Register("Serial",
				typeof(EltalorSerialPort),
				new PortDiscoveryDelegate(EltalorSerialPort.GetAvailablePorts));

			// finish registration by assigning the port manager to the port selector control
			cbPorts.Manager = manager;


			// Defaults used for any value the settings file does not supply.
			settingsData = new AutoSettings(
				"",
				"source",
				"Serial: COM1",
				false,
				Rate.Auto,
				false,
				false);

			LoadSettings();

			bool downloadRight = false;

			// A file given on the command line goes to the front of the list and is downloaded at
			// once; in that case no programming package is looked for.
			if ((args.Length > 0) &&
				File.Exists(args[0]))
			{
				AddToRecent(args[0]);

				downloadRight = true;
			}
			else
			{
				LoadProgrammingPackage();
			}

			// FileSelected defers its "Cannot find" prompt through BeginInvoke, which needs the
			// window handle.
			CreateHandle();

			// select file
			FileSelected(0);		

			// Progress and messages from the followed worker arrive through these two handlers.
			progressMonitor = new GeneralFollower(200, timerEventPump);
			progressMonitor.Message += new GeneralMessageEvent(follower_Message);
			progressMonitor.Progress += new ProgressChangeEvent(follower_Progress);


			// Stays disabled until SetState(false) marks a download as running.
			tsbCancel.Enabled = false;
			if (downloadRight)
			{
				// -1 asks for every entry of the loader to be downloaded.
				DownloadFirmware(-1);
			}
		}

		/// <summary>
		/// Reads package settings from the auto file in the program's .load folder or, failing
		/// that, from data appended to the executable. It then applies them and hides the controls
		/// that would change file, target or settings.
		/// </summary>
		private void LoadProgrammingPackage()
		{
			string programDir = Path.GetDirectoryName(Application.ExecutablePath);

			string autoDir = programDir + "\\" + LOAD_DIR;
			string filePath = autoDir + "\\" + autoFile;

			byte[] image = null;
			// fileText is null when neither source exists, and then nothing here changes the
			// window.
			string fileText = File.Exists(filePath) ? File.ReadAllText(filePath) : ReadSelfPackage(out image);

			if (fileText != null)
			{
				if (image != null)
				{
					// A Self package's image is unpacked to a folder of its own, which then stands
					// for the program's folder.
					programDir = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Application.ExecutablePath);
					Directory.CreateDirectory(programDir + "\\" + LOAD_DIR);
				}

				// Matches lines as written by CreateProgrammingPackage, e.g. <Target
				// Value="core"/> gives type Target and value core.
				Regex matcher = new Regex("\\<\\s*(?<type>\\w+)\\s*Value\\s*\\=\\s*\"(?<value>.*)\"\\s*/\\>");
				MatchCollection matches = matcher.Matches(fileText);

				foreach (Match m in matches)
				{
					if (m.Groups["type"].Value == "Filename")
					{
						// The package names the image relative to the program's folder, e.g.
						// .load\fw.bin.
						string imagePath = Path.Combine(programDir, m.Groups["value"].Value);
						if (image != null)
						{
							File.WriteAllBytes(imagePath, image);
						}
						AddToRecent(imagePath);
					}
					else if (m.Groups["type"].Value == "Target")
					{
						cbTarget.SelectedItem = m.Groups["value"].Value;
					}
					else if (m.Groups["type"].Value == "FastLoad")
					{
						// bool.Parse accepts the True or False text that CreateProgrammingPackage
						// writes, and throws on anything else.
						commsRate.FastLoad = bool.Parse(m.Groups["value"].Value);
					}
				}

				// From here the user can only download the packaged image; Ctrl+Alt+End in
				// MainForm_KeyDown turns these controls back on.
				tsbOpen.Visible = false;
				cbTarget.Enabled = false;
				ShowPropertyPopup(false);
				tsbSettings.Visible = false;
			}
		}

		private string ReadSelfPackage(out byte[] image)
		{
			// A Self package is this program with "AUTO", the auto-file lines, a zero byte and the
			// image appended (see CreateProgrammingPackage); without them this returns null.
			byte[] program = File.ReadAllBytes(Application.ExecutablePath);
			// Code page 28591 maps every byte to exactly one char, so the index found in the
			// string is also the byte offset in the file.
			int start = Encoding.GetEncoding(28591).GetString(program).IndexOf("AUTO<", StringComparison.Ordinal);
			image = null;

			if (start == -1)
			{
				return null;
			}

			// The first zero byte after the marker ends the header. Example: "AUTO" plus 120
			// header bytes starting at 1000 puts the zero at 1124, so the text is bytes 1004 to
			// 1123 and the image starts at 1125.
			int end = Array.IndexOf(program, (byte)0, start);
			image = new byte[program.Length - end - 1];
			Array.Copy(program, end + 1, image, 0, image.Length);

			return Encoding.UTF8.GetString(program, start + 4, end - start - 4);
		}

		/// <summary>
		/// Deletes only the auto file on disk and asks first; data appended to the executable is
		/// not touched.
		/// </summary>
		private void RemoveProgrammingPackageLock()
		{
			string programDir = Path.GetDirectoryName(Application.ExecutablePath);

			string autoDir = programDir + "\\" + LOAD_DIR;
			string filePath = autoDir + "\\" + autoFile;

			if (File.Exists(filePath))
			{
				DialogResult result = MessageBox.Show("Delete current auto file?", "Auto File (" + autoFile + ")", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
				{
					File.Delete(filePath);
				}
			}
		}

		/// <summary>
		/// Asks for a destination, then writes the Filename, Target and FastLoad lines for the
		/// current file. Self appends them with the image to a copy of the exe; Zip and CD bundle
		/// them with the exe and its DLLs. Returns the zip path whatever the destination, or ""
		/// when the dialog is cancelled; it needs currentFileIndex to name an existing entry.
		/// </summary>
		private string CreateProgrammingPackage()
		{
			AutoSelect auto = new AutoSelect();
			if (auto.ShowDialog() == DialogResult.OK)
			{
				// original fw image
				string cleanFilePath = ParseFilePathAndName(recentItems[currentFileIndex].Path);

				// package root dir
				string appRoot = Application.CommonAppDataPath;
				// auto file dir
				string autoDir = appRoot + "\\" + LOAD_DIR;
				// cleaned fw image copy
				string newFilePath = autoDir + "\\" + Path.GetFileName(cleanFilePath);

				// For an image fw.bin the outputs are packages\bcpgui_fw.zip,
				// packages\bcpgui_fw.exe and the staging folder packages\bcpgui_fw_CD.
				string pckRoot = appRoot + "\\" + PACK_NAME;
				string fileName = Path.GetFileNameWithoutExtension(newFilePath);

				// package name
				string pckPath = pckRoot + "\\bcpgui_" + fileName + ".zip";

				// cd package name
				string cdPath = pckRoot + "\\bcpgui_" + fileName + ".exe";
				string cdImgPath = pckRoot + "\\bcpgui_" + fileName + "_CD";

				string autoPath = autoDir + "\\" + autoFile;

				if (!Directory.Exists(pckRoot))
				{
					Directory.CreateDirectory(pckRoot);
				}

				if (!Directory.Exists(autoDir))
				{
					Directory.CreateDirectory(autoDir);
				}

				// create auto file
				Stream autoStream = null;
				Stream cdStream = null;
				
				// Zip and CD need the auto file and image on disk in .load, while Self builds its
				// header in memory behind the "AUTO" marker and appends it to the exe copy.
				if (auto.Destination != AutoSelect.Dest.Self)
				{
					autoStream = new FileStream(autoPath, FileMode.Create);

					// copy resources
					File.Copy(cleanFilePath, newFilePath, true);
				}
				else
				{
					autoStream = new MemoryStream();

					autoStream.Write(StringExtender.ToBytesAscii("AUTO"), 0, 4);					

					// program copy
					File.Copy(Application.ExecutablePath, cdPath, true);
				}

			
				if (autoStream != null)
				{
					StreamWriter writer = new StreamWriter(autoStream);
					// The path is relative, e.g. .load\fw.bin, so LoadProgrammingPackage can
					// combine it with whichever folder the package runs from.
					writer.WriteLine("<Filename Value=\"" + LOAD_DIR + "\\" + Path.GetFileName(newFilePath) + "\"/>");
					writer.WriteLine("<Target Value=\"" + cbTarget.SelectedItem.ToString() + "\"/>");
					writer.WriteLine("<FastLoad Value=\"" + commsRate.FastLoad + "\"/>");
					writer.Flush();

					// For Self the memory stream is left open because the zero byte and the image
					// still have to be added to it.
					if (auto.Destination != AutoSelect.Dest.Self)
					{
						autoStream.Flush();
						autoStream.Close();
					}
				}

				// get dependences
				string[] dllPaths = System.IO.Directory.GetFiles(
					Path.GetDirectoryName(Application.ExecutablePath).ToPath() + RESOURCE_DIR,
					"*.dll", SearchOption.TopDirectoryOnly);
				

				switch (auto.Destination)
				{
					case AutoSelect.Dest.Self:
						{
							// append fw image
							using (FileStream fs = new FileStream(cleanFilePath, FileMode.Open))
							{
								BinaryReader read = new BinaryReader(fs);

								// terminate header
								autoStream.WriteByte(0);

								byte[] fragment = read.ReadBytes((int)fs.Length);
								autoStream.Write(fragment, 0, fragment.Length);
							}

							// Rewinding is needed to read the whole buffer back; it is then
							// appended after the copied exe's own bytes.
							autoStream.Position = 0;
							cdStream = new FileStream(cdPath, FileMode.Append);
							BinaryReader combine = new BinaryReader(autoStream);
							cdStream.Write(combine.ReadBytes((int)autoStream.Length), 0, (int)autoStream.Length);

							autoStream.Flush();
							cdStream.Flush();
							cdStream.Close();
							autoStream.Close();
							break;
						}

					case AutoSelect.Dest.Zip:
						{
							// The old zip is removed first so the package holds only the entries
							// added below.
							if (File.Exists(pckPath) == true)
							{
								File.Delete(pckPath);
							}

							using (ICSharpCode.SharpZipLib.Zip.ZipFile pkg = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(pckPath))
							{
								// Every entry sits under a folder named after the zip, e.g.
								// bcpgui_fw\.load\autofile.xml and bcpgui_fw\<exe name>, so
								// unpacking yields one ready-to-run folder.
								string autoName = Path.GetFileNameWithoutExtension(pckPath);

								pkg.BeginUpdate();

								pkg.Add(autoPath, autoName + "\\" + LOAD_DIR + "\\" + autoFile);
								pkg.Add(newFilePath, autoName + "\\" + LOAD_DIR + "\\" + Path.GetFileName(newFilePath));
								pkg.Add(Application.ExecutablePath, autoName + "\\" + Path.GetFileName(Application.ExecutablePath));

								foreach(string path in dllPaths)
								{
									pkg.Add(path, autoName + "\\" + Path.GetFileName(path));
								}

								pkg.CommitUpdate();

								pkg.Close();
							}

							// locate dir
							sfdLoader.Title = "Save File As";
							sfdLoader.FileName = Path.GetFileName(pckPath);
							sfdLoader.Filter = "Zip Files(*.zip)|*.zip";

							// save package
							if (sfdLoader.ShowDialog() == DialogResult.OK)
							{
								System.IO.File.Copy(pckPath, sfdLoader.FileName, true);
								MessageBox.Show("Auto file created: " + sfdLoader.FileName, "Auto File (" + fileName + ")",
									MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}

							break;
						}

					case AutoSelect.Dest.CD:
						{
							// The staging folder is rebuilt from scratch on each run, so files
							// from an earlier package do not carry over.
							if (Directory.Exists(cdImgPath) == true)
							{
								Directory.Delete(cdImgPath, true);
							}

							Directory.CreateDirectory(cdImgPath);
							Directory.CreateDirectory(cdImgPath.ToPath() + LOAD_DIR);
							Directory.CreateDirectory(cdImgPath.ToPath() + RESOURCE_DIR);

							foreach(string path in dllPaths)
							{
								System.IO.File.Copy(path, cdImgPath.ToPath() + RESOURCE_DIR.ToPath() +
									Path.GetFileName(path));
							}
							
							System.IO.File.Copy(autoPath, cdImgPath.ToPath() +
								LOAD_DIR.ToPath() + autoFile);
							System.IO.File.Copy(newFilePath, cdImgPath.ToPath() +
								LOAD_DIR.ToPath() + Path.GetFileName(newFilePath));

							System.IO.File.Copy(Application.ExecutablePath, cdImgPath.ToPath() +
								Path.GetFileName(Application.ExecutablePath));


							// autorun.ini starts the copied executable, uses its first icon and
							// labels the disc after the image.
							using (FileStream autorun = new FileStream(cdImgPath.ToPath() + "autorun.ini", FileMode.Create))
							{
								StreamWriter write = new StreamWriter(autorun);

								write.WriteLine("[autorun]");
								write.WriteLine("open=" + Path.GetFileName(Application.ExecutablePath));
								write.WriteLine("icon=" + Path.GetFileName(Application.ExecutablePath) + ",0");
								write.WriteLine("label=" + fileName + " Loader");
								
								write.Flush();
								autorun.Flush();
								autorun.Close();
							}

							DialogResult result = fbdLoader.ShowDialog();
							if (result == DialogResult.OK)
							{
								bool copy = true;
								string pckCDPath = fbdLoader.SelectedPath + System.IO.Path.DirectorySeparatorChar +
									Path.GetFileName(cdImgPath);
								if (Directory.Exists(pckCDPath))
								{
									DialogResult overwrite = MessageBox.Show("Programming CD package exists. Do you wish to overwrite?", "Programming package",
										MessageBoxButtons.YesNo, MessageBoxIcon.Question);

									if (overwrite == DialogResult.No)
									{ 
										copy = false;
									}
								}

								if (copy)
								{
									if (!Directory.Exists(pckCDPath))
									{
										Directory.CreateDirectory(pckCDPath);
									}

									// The image is built in the packages folder and then copied to
									// the chosen folder with its .load subfolder.
									Directory.CreateDirectory(pckCDPath.ToPath() + LOAD_DIR);

									// Each path keeps its place below the staging folder, e.g.
									// ...\bcpgui_fw_CD\.load\fw.bin is copied to
									// <chosen>\bcpgui_fw_CD\.load\fw.bin.
									string[] files = Directory.GetFiles(cdImgPath, "*", SearchOption.AllDirectories);
									foreach (string file in files)
									{
										System.IO.File.Copy(file, file.Replace(cdImgPath, pckCDPath), true);
									}
									MessageBox.Show("Auto File CD image created: " + pckCDPath, "Auto File (" + fileName + ")",
										MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}

							break;
						}

					default:
						break;
				}

				// Removes the working .load folder with its auto file and image copy; the packages
				// folder and its outputs stay.
				if (Directory.Exists(autoDir) == true)
				{
					Directory.Delete(autoDir,true);
				}

				return pckPath;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Acts only on a real change of mode, so a second SetState(false) cannot overwrite the
		/// saved states. Restoring them keeps a package-locked window locked after a download.
		/// </summary>
		private void SetState(bool enabled)
		{
			if (!enabled && isEnabled)
			{
				cbTargetState = cbTarget.Enabled;
				tsbOpenState = tsbOpen.Enabled;

				cbTarget.Enabled = false;
				tsbOpen.Enabled = false;
				cbPorts.Enabled = false;
				tsbDownload.Enabled = false;
				tsbCancel.Enabled = true;

				isEnabled = false;
			}
			else if (!isEnabled && enabled)
			{
				cbTarget.Enabled = cbTargetState;
				tsbOpen.Enabled = tsbOpenState;
				cbPorts.Enabled = true;
				tsbDownload.Enabled = true;
				tsbCancel.Enabled = false;

				isEnabled = true;
			}
		}

		/// <summary>
		/// The popup is created once, reused and shown modally; false only hides it if it exists.
		/// </summary>
		private void ShowPropertyPopup(bool show)
		{
			if (show)
			{
				if (propertyPop == null)
				{
					propertyPop = new PropertyPopup(commsRate);
				}
				
				propertyPop.ShowDialog();

				// FileSelected restores the rate kept with each file, so the current file keeps
				// the rate picked here.
				if (currentFileIndex != -1)
				{
					recentItems[currentFileIndex].ConnectRate = commsRate.ConnectionRate;
				}
			}
			else
			{
				if (propertyPop != null)
				{
					propertyPop.Hide();
				}
			}
		}

		private string FormatFormTitle()
		{
			// Example: a label text of "fw.bin [C:\img]" gives the title suffix [fw.bin], and an
			// empty label gives no suffix.
			string path = ParseFilePathAndName(lblFilename.Text);

			string title = "BC Programmer GUI - " + Eltalor.ConsoleHelper.GetVersionString();
			if (path != "")
			{
				title += "  [" + Path.GetFileName(path) + "]";
			}

			return title;
		}

		/// <summary>
		/// Same folder and base name with a .bin extension, e.g. fw.mif gives fw.bin; the file is
		/// overwritten if it exists.
		/// </summary>
		private string GetConvertName(string path)
		{
			return Path.GetDirectoryName(path).ToPath() +
				Path.GetFileNameWithoutExtension(path) + ".bin";
		}

		/// <summary>
		/// Only core, source and dsp map to a provider type; pack, bundle and no selection all give
		/// Unknown.
		/// </summary>
		private ProviderType GetTypeFromTarget()
		{
			ProviderType type = ProviderType.Unknown;

			if (cbTarget.SelectedIndex != -1)
			{
				string item = cbTarget.SelectedItem.ToString();
				switch (item)
				{
					case "core":
						type = ProviderType.LegacyCore;
						break;
					case "source":
						type = ProviderType.LegacySource;
						break;
					case "dsp":
						type = ProviderType.LegacyDSP;
						break;
				}
			}

			return type;
		}

		private void AddMessage(string message)
		{
			tbLog.AppendText(message);
		}

		private void follower_Progress(object sender, WorkerRunState state, float perc)
		{
			// The percentage is truncated, e.g. 99.7 shows as 99.
			msgProgressBar1.Value = (int)perc;

			switch (state)
			{
				// On either end state the port is closed, a closing line is queued on the worker,
				// the worker is released and the controls are re-enabled.
				case WorkerRunState.Cancelled:
					cbPorts.SelectedPort.Close();							
					mw.Messages.Enqueue("Aborted (possibly with errors).");
					mw = null;
					SetState(true);
					break;
				case WorkerRunState.Finished:
					mw.Messages.Enqueue("Port closed normally.");
					cbPorts.SelectedPort.Close();
					mw = null;
					SetState(true);
					break;
				default:
					break;
			}			
		}

		private void follower_Message(object sender, Notice msg)
		{
			// Notices that carry an exception are printed with the "%e" format, all others with
			// their default text.
			if (msg.Tag is Exception)
			{
				AddMessage(msg.ToString("%e") + "\r\n");
			}
			else
			{
				AddMessage(msg.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// index -1 downloads every entry of the loader; any other value keeps only that entry,
		/// counted in tsbDownload's drop-down order.
		/// </summary>
		private void DownloadFirmware(int index)
		{
			if (cbPorts.SelectedPort != null)
			{
				try
				{
					string path = recentItems[currentFileIndex].Path;

					Loader loader = null;

					loader = LoaderFactory.Create(path, GetTypeFromTarget());

					if (index != -1)
					{
						List<LoaderPair> pairs = new List<LoaderPair>() { loader.Path[index] };
						loader.loaders = pairs;
					}

					// A single .mif image (not an entry of a bundle) is also written out as a .bin
					// next to it before the download runs.
					if (loader.Path.Length == 1 &&
						Path.GetExtension(path) == ".mif")
					{
						FileStream outStream = new FileStream(GetConvertName(path), FileMode.Create);

						loader.Path[0].Source.Fill();

						loader.Path[0].Source.CopyTo(new LegacyBinaryProvider(null)).Export(outStream);

						outStream.Close();
					}

					for (int i = 0; i < loader.Path.Length; i++)
					{
						if (commsRate.ConnectionRate != Rate.Auto)
						{
							// Example: _115200 gives "_115200", Substring(1) gives "115200" and
							// the protocol is limited to that single rate.
							loader.Path[i].Protocol.ConnectionRates = new int[] { int.Parse(commsRate.ConnectionRate.ToString().Substring(1)) };
						}

					}

					// The follower is attached before the port is opened and the loader run.
					mw = loader.Worker;


					progressMonitor.Follow(mw);

					loader.Device = cbPorts.SelectedPort;
					// Serial ports are configured with "9600" before opening, whatever rate was
					// chosen.
					if (cbPorts.SelectedPort is EltalorSerialPort)
					{
						cbPorts.SelectedPort.Configure("9600");
					}
					cbPorts.SelectedPort.Open();

					loader.Run();

										
					// Only reached when nothing above threw; on an error the notice is shown and
					// the controls stay enabled.
					SetState(false);
				}
				catch (System.Exception e)
				{					
					Notice.ShowError("DownloadFirmware: " + e.Message + " " + e.Source + " " + e.StackTrace);
				}
			}
			else
			{
				AddMessage("Error: No Comm Port selected\r\n");
			}
		}
		
		
		/// <summary>
		/// Puts the path at the front of both recent lists and shows it. An entry with the same
		/// display name is moved rather than added twice, and once 25 entries exist the oldest is
		/// dropped.
		/// </summary>
		private void AddToRecent(string path)
		{
			const int maxCount = 25;
			string completePath = path.Trim();
			// FormatFilePathAndName returns the path it is given, so entries are matched by their
			// exact trimmed path text.
			string name = FormatFilePathAndName( completePath);

			int replaceIndex = -1;
			for (int i = 0; i < tsbOpen.DropDown.Items.Count; i++)
			{	
				if(tsbOpen.DropDown.Items[i].Text == name)
				{
					replaceIndex = i;
					break;
				}
			}

			if (replaceIndex != -1)
			{
				 tsbOpen.DropDown.Items.RemoveAt(replaceIndex);
				 recentItems.RemoveAt(replaceIndex);
			}
			else if (tsbOpen.DropDown.Items.Count == maxCount)
			{
				// Uses recentItems' count for the drop-down as well, relying on both lists having
				// the same length.
				tsbOpen.DropDown.Items.RemoveAt(recentItems.Count-1);
				recentItems.RemoveAt(recentItems.Count-1);
			}

			tsbOpen.DropDown.Items.Insert(0, new ToolStripMenuItem(name));

			lblFilename.Text = name;

			// The new entry takes the current rate and target text, which FileSelected or the
			// handlers below may later change.
			recentItems.Insert(0, new RecentItem()
			{
				Path = completePath,
				ConnectRate = commsRate.ConnectionRate,
				Target = cbTarget.SelectedText
			});
		}

		private string FormatFilePathAndName(string path)
		{
			StringBuilder builder = new StringBuilder();

			string name = Path.GetFileName(path);
			string truncDir = "[" + Path.GetDirectoryName(path) + "]";

			int spaceCount = 0;

			builder.Append(name);
			builder.Append(' ', spaceCount > 1 ? spaceCount : 1);
			builder.Append(truncDir);

			return path;
		}
		
		/// <summary>
		/// Turns "name [folder]" back into a path, e.g. "fw.bin [C:\img]" gives C:\img\fw.bin; text
		/// without exactly two parts is returned as given.
		/// </summary>
		private string ParseFilePathAndName(string name)
		{
			string[] components = name.Split(new char[] {'[',']'}, StringSplitOptions.RemoveEmptyEntries);
			
			if (components.Length == 2)
			{
				return components[1].Trim() + "\\" + components[0].Trim();
			}
			else
			{
				return name;
			}
			
		}

		/// <summary>
		/// The drop-down is rebuilt in recentItems order so that drop-down indexes and list indexes
		/// agree from the start.
		/// </summary>
		private void LoadSettings()
		{
			settings.Fill(settingsFile);
			
			settings.Load("Settings", settingsData);

			recentItems.AddRange(settingsData.RecentList);

			cbTarget.SelectedItem = settingsData.Target;
			commsRate.FastLoad = settingsData.FastLoad;
			commsRate.ConnectionRate = settingsData.ConnectRate;

			cbPorts.SelectPort(settingsData.Port);

			tsbOpen.DropDown.Items.Clear();
			for (int i = 0; i < recentItems.Count; i++)
			{
				tsbOpen.DropDown.Items.Add(FormatFilePathAndName(recentItems[i].Path));
			}
		}

		/// <summary>
		/// Copies the window's current choices into settingsData and writes them; any exception
		/// from writing the file is ignored, so closing goes on.
		/// </summary>
		private void SavePersistSettings()
		{
			settingsData.RecentList = recentItems.ToArray();
			settingsData.Target = cbTarget.SelectedItem != null ? cbTarget.SelectedItem.ToString() : "source";
			settingsData.Port = cbPorts.SelectedPort != null ? cbPorts.SelectedItem.Name : "";
			settingsData.FastLoad = commsRate.FastLoad;
			settingsData.ConnectRate = commsRate.ConnectionRate;

			settings.Save("Settings", settingsData);

			try
			{
				settings.Persist(settingsFile);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Adds one drop-down entry per part so it can be downloaded alone, logs the part, and
		/// returns its version, e.g. Version 3 gives "V3".
		/// </summary>
		private string ProcessVersionData(PType ptype)
		{
			tsbDownload.DropDown.Items.Add(ptype.BaseType.ToString());
			
			string version = string.Format("V{0}", ptype.Version);

			AddMessage(string.Format("    {0}: {1} - {2}\r\n", 
				ptype.BaseType.ToString(), ptype.Target, version));

			return version;
		}
		
		
		/// <summary>
		/// Opens the file as a bundle and returns the type data of each entry, in the loader's
		/// order.
		/// </summary>
		private PType[] ExtractBundleData(string path)
		{
			var loader = LoaderFactory.Create(path, ProviderType.Bundle);

			PType[] types = new PType[loader.Path.Length];

			for (int i = 0; i < loader.Path.Length; i++)
			{
				types[i] = loader.Path[i].Source.PType;
			}

			return types;
		}


		/// <summary>
		/// Loads the entry at index if its file exists: the target is set from the detected type,
		/// versions are logged and shown, and the entry's saved rate is restored. A missing file
		/// leaves currentFileIndex unchanged, and an empty list only refreshes the title.
		/// </summary>
		private void FileSelected(int index)
		{
			if (recentItems.Count > 0)
			{
				tsbDownload.DropDown.Items.Clear();

				if (File.Exists(recentItems[index].Path))
				{
					currentFileIndex = index;
					lblFilename.Text = recentItems[currentFileIndex].Path;

					PType type = ProviderFactory.GetFullType(recentItems[currentFileIndex].Path);

					if (Path.GetExtension(ofdCode.FileName).ToLower() == ".xbin")
					{
						cbTarget.SelectedItem = BUNDLE_STR;
					}

					string coreVersion = "";
					string dspVersion = "";
					string sourceVersion = "";

					// The target is set from the file, so the combo is locked except in the
					// unknown case below, which lets the user choose.
					cbTarget.Enabled = false;

					AddMessage(string.Format("Loaded {0} ({1} - {2}):\r\n", 
						type.Type.ToString(), recentItems[currentFileIndex].Path, type.Date.ToShortDateString()));

					switch (type.Type)
					{
						case ProviderType.LegacyCore:
							cbTarget.SelectedItem = "core";
							coreVersion = ProcessVersionData(type);
							break;

						case ProviderType.LegacyDSP:
							cbTarget.SelectedItem = "dsp";
							dspVersion = ProcessVersionData(type);
							break;

						case ProviderType.LegacySource:
							cbTarget.SelectedItem = "source";
							sourceVersion = ProcessVersionData(type);
							break;

						case ProviderType.LegacyPack:
							cbTarget.SelectedItem = "pack";
							ProcessVersionData(type);
							break;

						case ProviderType.Bundle:
							cbTarget.SelectedItem = BUNDLE_STR;

							var bundleTypes = ExtractBundleData(
								recentItems[currentFileIndex].Path);

							for (int i = 0; i < bundleTypes.Length; i++)
							{
								var version = ProcessVersionData(bundleTypes[i]);

								switch (bundleTypes[i].Type)
								{

									case ProviderType.LegacyCore:
										coreVersion = version;
										break;

									case ProviderType.LegacySource:
										sourceVersion = version;
										break;

									case ProviderType.LegacyDSP:
										dspVersion = version;
										break;
								}
							}

							break;

						default:
							cbTarget.Enabled = true;
							cbTarget.SelectedIndex = -1;
							AddMessage("    Unknown file type\r\n");
							break;
					}

					// Parts not present in the file leave their label empty.
					lblCoreVersion.Text = coreVersion;
					lblSourceVersion.Text = sourceVersion;
					lblDspVersion.Text = dspVersion;

					commsRate.ConnectionRate = recentItems[currentFileIndex].ConnectRate;
				}
				else
				{
					AddMessage(string.Format("Cannot find {0}\r\n", recentItems[index].Path));
					// The prompt is deferred through the form's message loop and captures index, so
					// it assumes both lists are unchanged when the prompt runs.
					BeginInvoke((Action)(() =>
					{
						if (MessageBox.Show(string.Format("Cannot find {0}\r\n", recentItems[index].Path) +
							"Do you want to remove it from the file list?", "Load file", MessageBoxButtons.YesNo,
							MessageBoxIcon.Question) == DialogResult.Yes)
						{
							recentItems.RemoveAt(index);
							tsbOpen.DropDown.Items.RemoveAt(index);
						}
					}));
				}
				
			}

			this.Text = FormatFormTitle();
		}

		private void tsbOpen_Click(object sender, EventArgs e)
		{			
			if (ofdCode.ShowDialog() == DialogResult.OK)
			{
				AddToRecent( ofdCode.FileName );

				FileSelected(0);
			}
		}

		private void tsbOpen_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The drop-down index equals the recentItems index, because both lists are kept in the
			// same order.
			FileSelected(tsbOpen.DropDown.Items.IndexOf(e.ClickedItem));
		}

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			// Hidden shortcuts: Ctrl+Alt+Home builds a package and Ctrl+Alt+End unlocks a packaged
			// window. They reach the form first because KeyPreview is on.
			if (e.Control && e.Alt)
			{
				try
				{
					if (e.KeyCode == Keys.Home)
					{
						CreateProgrammingPackage();

						e.Handled = true;
					}
					else if (e.KeyCode == Keys.End)
					{
						tsbOpen.Visible = true;
						cbTarget.Enabled = true;
						tsbSettings.Visible = true;

						RemoveProgrammingPackageLock();
						e.Handled = true;
					}
				}
				catch (Exception ex)
				{
					Notice.Show(ex);
				}
			}
		}

		private void tsbSettings_Click(object sender, EventArgs e)
		{
			ShowPropertyPopup(true);
		}

		private void tsbCancel_Click(object sender, EventArgs e)
		{
			// Cancelling only asks the worker to stop; the port is closed and the controls are
			// restored when follower_Progress reports Cancelled.
			if (mw != null)
			{
				mw.Cancel(MonitoredWorker.WorkerCancelReasons.UserCancel);
			}
		}

		private void tsbDownload_Click(object sender, EventArgs e)
		{
			DownloadFirmware(-1);
		}

		private void tsbDownload_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			DownloadFirmware(tsbDownload.DropDown.Items.IndexOf(e.ClickedItem));	
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			SavePersistSettings();
		}

		private void cbTarget_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Nothing to keep it with while currentFileIndex is still -1, i.e. before any existing
			// file has been selected.
			if (currentFileIndex != -1)
			{
				recentItems[currentFileIndex].Target = cbTarget.Text;
			}
		}

		private void cbConnectRate_SelectedIndexChanged(object sender, EventArgs e)
		{
			recentItems[currentFileIndex].ConnectRate = commsRate.ConnectionRate;
		}

		private void MainForm_Shown(object sender, EventArgs e)
		{
			
		}

		private void tsmCreateLoader_Click(object sender, EventArgs e)
		{
			CreateProgrammingPackage();
		}

		private void tsmCreateBundle_Click(object sender, EventArgs e)
		{
			BundleForm bundleForm = new BundleForm();

			bundleForm.ShowDialog();
		}

		private void tsmConvertImage_Click(object sender, EventArgs e)
		{
			// Converts the current file only when its provider reports a .mif extension, writing
			// the .bin next to it.
			string path = recentItems[currentFileIndex].Path;

			FileProvider mifProvider = ProviderFactory.Create(path, ProviderType.Unknown);

			if (mifProvider != null &&
				mifProvider.PType.Extension == ".mif")
			{
				FileProvider binProvider = new LegacyBinaryProvider(null);

				FileStream outStream = new FileStream(GetConvertName(path), FileMode.Create);

				mifProvider.Fill();

				mifProvider.CopyTo(binProvider).Export(outStream);

				outStream.Close();

				MessageBox.Show("Successfully converted mif file to bin file.", "Convert Image", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else
			{
				MessageBox.Show("Conversion not supported for selected file type.", "Convert Image", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
