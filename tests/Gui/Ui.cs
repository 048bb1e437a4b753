using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using bcpgui;
using Xunit;

namespace Tests.Gui
{
    [CollectionDefinition("Gui", DisableParallelization = true)]
    public class GuiCollection { }

    /// <summary>
    /// Runs WinForms code on one STA thread, answers the modal dialogs it opens, reaches the
    /// form's private members and makes the small images the tests load.
    /// </summary>
    public static class Ui
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // DoEvents gives the thread its message queue first: under Mono a WinForms timer started
            // before the thread has one (as a form's fields do) never ticks once another thread
            // has used WinForms.
            Thread t = new Thread(() => { Application.DoEvents(); foreach (Action a in work.GetConsumingEnumerable()) a(); });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs action (and the messages it posts) while each modal form it opens is passed, in
        /// order, to the next answer; returns the caption and text of every form answered.
        /// </summary>
        public static List<string> Answering(Action action, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> handled = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.Modal && f.Visible && handled.Add(f))
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        seen.Add(f.Text + ": " + (text != null ? text.GetValue(f) : ""));
                        // Posted, as Mono does not tick a timer again while its Tick runs.
                        Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : Reply(DialogResult.Cancel);
                        f.BeginInvoke((Action)(() => answer(f)));
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                for (int i = 0; i < 10; i++) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { timer.Dispose(); }
            return seen;
        }

        public static Action<Form> Reply(DialogResult result) { return f => f.DialogResult = result; }

        public static object Call(object o, string name, params object[] args)
        {
            try { return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static MainForm NewForm()
        {
            MainForm form = new MainForm(new string[0]);
            form.Show();
            return form;
        }

        public static string SettingsFile { get { return Application.CommonAppDataPath + "/bcpgui.xml"; } }

        /// <summary>What tsbOpen_Click does once its dialog returns the file.</summary>
        public static void Open(MainForm form, string path)
        {
            Call(form, "AddToRecent", path);
            Call(form, "FileSelected", 0);
        }

        public static string Log(MainForm form) { return Get<TextBox>(form, "tbLog").Text; }

        public static string Dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bcpgui-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A legacy core image: 120832 raw bytes.</summary>
        public static byte[] Core()
        {
            return Enumerable.Range(0, 120832).Select(i => (byte)(i * 7)).ToArray();
        }

        /// <summary>A legacy source image: big-endian length-1 header, payload, "GMH!", padding to 256.</summary>
        public static byte[] Source(byte[] payload)
        {
            byte[] header = BitConverter.GetBytes(payload.Length - 1).Reverse().ToArray();
            byte[] padding = new byte[256 - (payload.Length + 8) % 256];
            return header.Concat(payload).Concat(Encoding.ASCII.GetBytes("GMH!")).Concat(padding).ToArray();
        }

        /// <summary>A 16-bit wide .mif holding data at byte address start.</summary>
        public static string Mif(byte[] data, int start)
        {
            StringBuilder sb = new StringBuilder("WIDTH=16;\nDEPTH=256;\nADDRESS_RADIX=HEX;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n");
            for (int i = 0; i < data.Length; i += 2)
                sb.AppendFormat(" {0:X8} : {1:X2}{2:X2};\n", (start + i) / 2, data[i + 1], data[i]);
            return sb.Append("END;\n/* End of file */\n").ToString();
        }

        public static string Write(string dir, string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>Copies the built program and its dlls into dir, under exeName.</summary>
        public static string CopyProgram(string dir, string exeName, byte[] appended)
        {
            string bin = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            foreach (string dll in Directory.GetFiles(bin, "*.dll"))
                File.Copy(dll, Path.Combine(dir, Path.GetFileName(dll)));
            string exe = Path.Combine(dir, exeName);
            File.WriteAllBytes(exe, File.ReadAllBytes(typeof(MainForm).Assembly.Location).Concat(appended).ToArray());
            return exe;
        }

        public static Process Start(string exe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetTempPath() };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        /// <summary>The names of the top-level windows on the X display.</summary>
        public static List<string> WindowNames()
        {
            List<string> names = new List<string>();
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr root, parent, children, name;
            int count;
            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                if (XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out name) != 0 && name != IntPtr.Zero)
                {
                    names.Add(Marshal.PtrToStringAnsi(name));
                    XFree(name);
                }
            }
            if (children != IntPtr.Zero) XFree(children);
            XCloseDisplay(display);
            return names;
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds) Thread.Sleep(100);
            return condition();
        }
    }
}
