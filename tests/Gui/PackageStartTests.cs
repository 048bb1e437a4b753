/*
 * Starts the built program as a separate process from a copy in dir and checks, by window titles,
 * that it loads the image its package points to. In the first test the package is a .load folder
 * with autofile.xml; in the second it is a payload appended to the program copy. The second test
 * also checks that the payload is unpacked to the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The program started from a package, as its own process: the package is read from beside
    /// the program, so these copy the built program into a folder of their own.
    /// </summary>
    [Collection("Gui")]
    public class PackageStartTests : IDisposable
    {
        readonly string dir = Ui.Dir();
        Process program;

        public void Dispose()
        {
            // A test that fails before its own Kill leaves the program running, so it is stopped
            // here before its folder is deleted.
            if (program != null && !program.HasExited) program.Kill();
            Directory.Delete(dir, true);
        }

        bool MainWindowShows(string image)
        {
            // The title must start with the program's name and contain the image's file name.
            return Ui.WaitFor(() => Ui.WindowNames().Any(n => n.StartsWith("BC Programmer GUI - ") && n.Contains(image)), 60);
        }

        [Fact]
        public void AutoFileBesideTheProgramLoadsItsImageByRelativePath()
        {
            Directory.CreateDirectory(dir + "/.load");
            Ui.Write(dir + "/.load", "radio-core-4.0.bin", Ui.Core());
            File.WriteAllText(dir + "/.load/autofile.xml", "<Filename Value=\".load\\radio-core-4.0.bin\"/>\n<Target Value=\"core\"/>\n");
            program = Ui.Start(Ui.CopyProgram(dir, "bcpgui.exe", new byte[0]));

            Assert.True(MainWindowShows("radio-core-4.0.bin"));
            // A "Load file" window appearing within the wait would be the error raised for an
            // image that was not found.
            Assert.False(Ui.WaitFor(() => Ui.WindowNames().Contains("Load file"), 3), "the image was not found");
        }

        [Fact]
        public void SelfPackageStartsWithTheImageItCarries()
        {
            string unpacked = Path.GetTempPath() + "bcpgui_radio-core-4.1";
            // Removed first, so the check below sees the image this start unpacked and not one
            // left from an earlier run.
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
            // The payload is "AUTO", then the auto file text, a NUL byte, and the raw core image;
            // it is appended to a copy named after the image.
            byte[] payload = Encoding.ASCII.GetBytes("AUTO<Filename Value=\".load\\radio-core-4.1.bin\"/>\r\n<Target Value=\"core\"/>\r\n\0")
                .Concat(Ui.Core()).ToArray();
            program = Ui.Start(Ui.CopyProgram(dir, "bcpgui_radio-core-4.1.exe", payload));

            Assert.True(MainWindowShows("radio-core-4.1.bin"));
            Assert.Equal(Ui.Core(), File.ReadAllBytes(unpacked + "/.load/radio-core-4.1.bin"));
            Assert.False(Ui.WaitFor(() => Ui.WindowNames().Contains("Load file"), 3), "the image was not found");
            program.Kill();
            program.WaitForExit();
            Directory.Delete(unpacked, true);
        }
    }
}
