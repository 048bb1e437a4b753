/*
 * Exercises MainForm's file jobs, which are opening each image kind, the recent list kept across
 * starts, converting a .mif, building bundles and loader packages, and the settings popup. Form
 * handlers are invoked by name through Ui.Call on a form made inside Ui.Run. Any dialogs they
 * raise are answered in order by the actions passed to Ui.Answering, whose returned list the
 * asserts read. The constructor writes five small images into dir. The only state carried from one
 * form to the next within a test is the settings file, which is deleted at each test's start and
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using bcpgui;
using Eltalor.Boot;
using Eltalor.Boot.Providers;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The program's jobs that need no radio, driven through MainForm's own handlers under Xvfb.
    /// </summary>
    [Collection("Gui")]
    public class MainFormTests : IDisposable
    {
        readonly string dir = Ui.Dir();
        /// <summary>
        /// Each name carries "radio", the image kind and a version, which the tests later expect to
        /// see in the log, labels and package names.
        /// </summary>
        readonly string core, source, dsp, coreMif, pack;

        public MainFormTests()
        {
            File.Delete(Ui.SettingsFile);
            core = Ui.Write(dir, "radio-core-1.2.3.bin", Ui.Core());
            source = Ui.Write(dir, "radio-source-2.0.1.bin", Ui.Source(new byte[1000]));
            dsp = Ui.Write(dir, "radio-dsp-3.1.bin", new byte[1024]);
            // The same core image as .mif text at base 0, so conversion and bundle tests have a
            // source that is not already binary.
            coreMif = Ui.Write(dir, "radio-core-1.5.mif", Encoding.ASCII.GetBytes(Ui.Mif(Ui.Core(), 0)));
            // Four zero bytes under .cpk; ProviderTests shows that this extension alone makes a
            // file a pack.
            pack = Ui.Write(dir, "radio-pack-1.0.cpk", new byte[4]);
        }

        public void Dispose()
        {
            File.Delete(Ui.SettingsFile);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartShowsTitleAndClosingKeepsFileListTargetAndRate()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                Assert.StartsWith("BC Programmer GUI - ", form.Text);
                Ui.Open(form, core);
                form.Close();
                // Closing writes the settings file, which is what the next form reads.
                Assert.True(File.Exists(Ui.SettingsFile));

                form = Ui.NewForm();
                // The opened file comes back as the first recent item, with its target selected
                // and the image loaded again into the log.
                Assert.Equal(core, Ui.Get<ToolStripSplitButton>(form, "tsbOpen").DropDown.Items[0].Text);
                Assert.Equal("core", Ui.Get<ComboBox>(form, "cbTarget").SelectedItem);
                Assert.Contains("Loaded LegacyCore (" + core, Ui.Log(form));
                form.Close();
            });
        }

        [Fact]
        public void OpenShowsTypeTargetAndVersionOfEachImageKind()
        {
            string bundle = Path.Combine(dir, "radio-bundle-1.0.bdl");
            BundleProvider bp = new BundleProvider(null);
            bp.Add(ProviderFactory.GetFullType(source), source);
            bp.Add(ProviderFactory.GetFullType(dsp), dsp);
            using (FileStream fs = new FileStream(bundle, FileMode.Create)) bp.Export(fs);

            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                Assert.Contains("*.cpk", Ui.Get<OpenFileDialog>(form, "ofdCode").Filter);
                // Each row holds the file to open, the provider type in its "Loaded" line, one
                // summary line, the expected cbTarget item, a version label's name, and that
                // label's text. The dsp row, for instance, expects 3.1 to be shown padded as
                // V3.1.0. The pack row expects lblCoreVersion to be empty, and the bundle row
                // expects its DSP summary line and its source version.
                var cases = new[]
                {
                    new[] { core, "LegacyCore", "Core: radio - V1.2.3", "core", "lblCoreVersion", "V1.2.3" },
                    new[] { source, "LegacySource", "Source: radio - V2.0.1", "source", "lblSourceVersion", "V2.0.1" },
                    new[] { dsp, "LegacyDSP", "DSP: radio - V3.1.0", "dsp", "lblDspVersion", "V3.1.0" },
                    new[] { coreMif, "LegacyCore", "Core: radio - V1.5.0", "core", "lblCoreVersion", "V1.5.0" },
                    new[] { pack, "LegacyPack", "Pack: radio - V1.0.0", "pack", "lblCoreVersion", "" },
                    new[] { bundle, "Bundle", "DSP: radio - V3.1.0", "bundle", "lblSourceVersion", "V2.0.1" },
                };
                foreach (string[] c in cases)
                {
                    Ui.Open(form, c[0]);
                    string log = Ui.Log(form);
                    // Starting at the last "Loaded " keeps lines from earlier opens on the same
                    // form from satisfying the checks.
                    string tail = log.Substring(log.LastIndexOf("Loaded "));
                    Assert.StartsWith("Loaded " + c[1] + " (" + c[0] + " - ", tail);
                    // Summary lines are indented four spaces and end with "\r\n", so the whole
                    // line must match.
                    Assert.Contains("    " + c[2] + "\r\n", tail);
                    Assert.Equal(c[3], Ui.Get<ComboBox>(form, "cbTarget").SelectedItem);
                    Assert.Equal(c[5], Ui.Get<Label>(form, c[4]).Text);
                }

                // the recent drop-down opens an earlier file again
                ToolStripSplitButton open = Ui.Get<ToolStripSplitButton>(form, "tsbOpen");
                // The drop-down holds every file opened above; picking the DSP one by its text
                // must reopen it and restore its target.
                ToolStripItem item = open.DropDown.Items.Cast<ToolStripItem>().First(i => i.Text == dsp);
                Ui.Call(form, "tsbOpen_DropDownItemClicked", open, new ToolStripItemClickedEventArgs(item));
                Assert.Equal(dsp, Ui.Get<Label>(form, "lblFilename").Text);
                Assert.Equal("dsp", Ui.Get<ComboBox>(form, "cbTarget").SelectedItem);
                form.Close();
            });
        }

        [Fact]
        public void MissingFileIsReportedAtStartAndRemovedOnYes()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                Ui.Open(form, core);
                form.Close();
                // Deleting after close leaves a recent entry that points to no file at the next
                // start.
                File.Delete(core);

                // The dialog raised while the form is built is answered Yes, and exactly one
                // dialog is expected.
                List<string> seen = Ui.Answering(() => form = Ui.NewForm(), Ui.Reply(DialogResult.Yes));
                Assert.Contains("Cannot find " + core, Ui.Log(form));
                Assert.StartsWith("Load file: Cannot find " + core, seen.Single());
                // Answering Yes drops the missing file from both the recentItems list and the
                // drop-down.
                Assert.Empty(Ui.Get<List<MainForm.RecentItem>>(form, "recentItems"));
                Assert.Empty(Ui.Get<ToolStripSplitButton>(form, "tsbOpen").DropDown.Items);
                form.Close();
            });
        }

        [Fact]
        public void ConvertImageWritesMifAsRawCoreBinAndRefusesOtherFiles()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                Ui.Open(form, coreMif);
                List<string> seen = Ui.Answering(() => Ui.Call(form, "tsmConvertImage_Click", null, EventArgs.Empty), Ui.Reply(DialogResult.OK));
                Assert.StartsWith("Convert Image: Successfully converted", seen.Single());
                string bin = Path.Combine(dir, "radio-core-1.5.bin");
                // The .bin beside the .mif, with the same base name, must hold exactly the raw
                // core bytes and open as LegacyCore.
                Assert.Equal(Ui.Core(), File.ReadAllBytes(bin));
                Ui.Open(form, bin);
                Assert.Contains("Loaded LegacyCore (" + bin, Ui.Log(form));

                // A .bin is open now, and converting it must be refused with a message instead.
                seen = Ui.Answering(() => Ui.Call(form, "tsmConvertImage_Click", null, EventArgs.Empty), Ui.Reply(DialogResult.OK));
                Assert.StartsWith("Convert Image: Conversion not supported", seen.Single());
                form.Close();
            });
        }

        [Fact]
        public void CreateBundleSavesABundleThatLoadsBack()
        {
            string bundle = Path.Combine(dir, "radio-bundle-2.0.bdl");
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                // The Create Bundle popup is driven through its own AddFiles and SaveBundle, then
                // closed with Cancel; the second answer acknowledges the message that follows.
                List<string> seen = Ui.Answering(() => Ui.Call(form, "tsmCreateBundle_Click", null, EventArgs.Empty), f =>
                {
                    Ui.Call(f, "AddFiles", (object)new[] { coreMif, source, dsp });
                    Ui.Call(f, "SaveBundle", bundle);
                    f.DialogResult = DialogResult.Cancel;
                }, Ui.Reply(DialogResult.OK));
                // Two dialogs in order: the popup, whose entry has nothing after "Create Bundle:
                // ", then the message naming the saved file.
                Assert.Equal(new[] { "Create Bundle: ", "Create Bundle: Bundle created: " + bundle }, seen);

                Ui.Open(form, bundle);
                // The Loaded line carries the day the bundle was made, today here, and lists the
                // entries in the order added, each with a three-part version.
                Assert.EndsWith("Loaded Bundle (" + bundle + " - " + DateTime.Now.ToShortDateString() + "):\r\n" +
                    "    Core: radio - V1.5.0\r\n    Source: radio - V2.0.1\r\n    DSP: radio - V3.1.0\r\n", Ui.Log(form));
                form.Close();
            });
            // Read back without the form, the bundle holds three paths, one for each added file.
            Assert.Equal(3, LoaderFactory.Create(bundle, ProviderType.Bundle).Path.Length);
        }

        /// <summary>
        /// The returned answer checks the radio button whose position among the popup's radio
        /// buttons equals the enum value, then closes with OK; the enum order must therefore match
        /// the buttons' order in Controls.
        /// </summary>
        static Action<Form> Pick(AutoSelect.Dest dest)
        {
            return f =>
            {
                f.Controls.OfType<RadioButton>().ElementAt((int)dest).Checked = true;
                f.DialogResult = DialogResult.OK;
            };
        }

        [Fact]
        public void CreateLoaderWritesZipCdAndSelfPackages()
        {
            // Zip and self packages land in the packages subfolder of the app data path; the CD
            // image goes to the folder preset in fbdLoader below.
            string packages = Application.CommonAppDataPath + "/packages/";
            string chosen = Ui.Dir();
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.NewForm();
                    Ui.Open(form, core);

                    Ui.Answering(() => Ui.Call(form, "tsmCreateLoader_Click", null, EventArgs.Empty), Pick(AutoSelect.Dest.Zip));
                    // The package is named "bcpgui_" plus the image name without extension. Inside
                    // it, autofile.xml and the image sit in .load, while the program and at least
                    // one .dll sit beside .load.
                    using (ZipFile zip = new ZipFile(packages + "bcpgui_radio-core-1.2.3.zip"))
                    {
                        string[] names = zip.Cast<ZipEntry>().Select(e => e.Name).ToArray();
                        Assert.Contains("bcpgui_radio-core-1.2.3/.load/autofile.xml", names);
                        Assert.Contains("bcpgui_radio-core-1.2.3/.load/radio-core-1.2.3.bin", names);
                        Assert.Contains("bcpgui_radio-core-1.2.3/" + Path.GetFileName(Application.ExecutablePath), names);
                        Assert.Contains(names, n => n.EndsWith(".dll"));
                    }

                    Ui.Get<FolderBrowserDialog>(form, "fbdLoader").SelectedPath = chosen;
                    // Ctrl+Alt+Home through the form's KeyDown handler opens the same package
                    // popup; its answers pick CD, then acknowledge two messages in order.
                    List<string> seen = Ui.Answering(() => Ui.Call(form, "MainForm_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.Alt | Keys.Home)),
                        Pick(AutoSelect.Dest.CD), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK));
                    Assert.Contains(seen, s => s.StartsWith("Auto File (radio-core-1.2.3): Auto File CD image created"));
                    string cd = Path.Combine(chosen, "bcpgui_radio-core-1.2.3_CD");
                    // The CD folder has a "_CD" suffix; it holds the raw image, an auto file
                    // naming target core, and an autorun.ini that opens the program by file name.
                    Assert.Equal(Ui.Core(), File.ReadAllBytes(cd + "/.load/radio-core-1.2.3.bin"));
                    Assert.Contains("<Target Value=\"core\"/>", File.ReadAllText(cd + "/.load/autofile.xml"));
                    Assert.Contains("open=" + Path.GetFileName(Application.ExecutablePath), File.ReadAllText(cd + "/autorun.ini"));

                    Ui.Answering(() => Ui.Call(form, "tsmCreateLoader_Click", null, EventArgs.Empty), Pick(AutoSelect.Dest.Self));
                    byte[] self = File.ReadAllBytes(packages + "bcpgui_radio-core-1.2.3.exe");
                    // The self package is the program's own bytes followed by a payload, so 100
                    // bytes read at the program's length show the payload's start: "AUTO", then
                    // the auto file with a backslash path.
                    string payload = Encoding.ASCII.GetString(self, (int)new FileInfo(Application.ExecutablePath).Length, 100);
                    Assert.StartsWith("AUTO<Filename Value=\".load\\radio-core-1.2.3.bin\"/>", payload);
                    // The image ends the package; its last 120832 bytes, the core image's length
                    // (ProviderTests expects that size), must equal the core.
                    Assert.Equal(Ui.Core(), self.Skip(self.Length - 120832).ToArray());
                    form.Close();
                });
            }
            finally { Directory.Delete(chosen, true); }
        }

        /// <summary>The package's auto file, put beside the program, starts it with the fast load it was made with.</summary>
        [Fact]
        public void PackageMadeWithFastLoadStartsWithFastLoad()
        {
            string chosen = Ui.Dir();
            // An auto file in .load beside the running program is read at the next start; finally
            // removes the folder so later tests start without it.
            string load = Path.GetDirectoryName(Application.ExecutablePath) + "/.load";
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.NewForm();
                    Ui.Open(form, core);
                    // FastLoad is set before the package is made, so the auto file written into
                    // the CD carries it.
                    Ui.Get<MainForm.CommsRate>(form, "commsRate").FastLoad = true;
                    Ui.Get<FolderBrowserDialog>(form, "fbdLoader").SelectedPath = chosen;
                    Ui.Answering(() => Ui.Call(form, "MainForm_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.Alt | Keys.Home)),
                        Pick(AutoSelect.Dest.CD), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK));
                    form.Close();
                    // With no settings file, the next form cannot take FastLoad from settings;
                    // only the copied auto file can set it.
                    File.Delete(Ui.SettingsFile);

                    Directory.CreateDirectory(load);
                    // The CD's .load files are copied beside the program, as a started package
                    // would have them.
                    foreach (string f in Directory.GetFiles(Path.Combine(chosen, "bcpgui_radio-core-1.2.3_CD/.load")))
                        File.Copy(f, Path.Combine(load, Path.GetFileName(f)));
                    form = Ui.NewForm();
                    Assert.True(Ui.Get<MainForm.CommsRate>(form, "commsRate").FastLoad);
                    form.Close();
                });
            }
            finally
            {
                Directory.Delete(chosen, true);
                if (Directory.Exists(load)) Directory.Delete(load, true);
            }
        }

        [Fact]
        public void SettingsPopupRateAndFastLoadAreKept()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                Ui.Open(form, core);
                Ui.Answering(() => Ui.Call(form, "tsbSettings_Click", null, EventArgs.Empty), f =>
                {
                    // The test expects index 2 to be Rate._115200; the only checkbox is fast load,
                    // and OK keeps both.
                    f.Controls.OfType<ComboBox>().Single().SelectedIndex = 2;
                    f.Controls.OfType<CheckBox>().Single().Checked = true;
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                form.Close();

                form = Ui.NewForm();
                MainForm.CommsRate rate = Ui.Get<MainForm.CommsRate>(form, "commsRate");
                // After a close and a new start, both values must come back from the settings
                // file.
                Assert.Equal(MainForm.Rate._115200, rate.ConnectionRate);
                Assert.True(rate.FastLoad);
                form.Close();
            });
        }
    }
}
