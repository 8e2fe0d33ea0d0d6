using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using T9_ControlCenter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace T9_ControlCenter.Tests
{
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// The program as Program.Main starts it, on its own UI thread, on an ED9 with a 3G modem.
    /// What the start left behind is noted before any test runs.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        [DllImport("user32.dll")]
        static extern int DeliverKey(int scanCode, int flags);

        public const string Enum = @"SYSTEM\CurrentControlSet\Enum\T9TEST";
        public const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public readonly Form1 Form;
        private readonly Thread ui;
        public readonly string StartCulture;
        public readonly byte StartHotKeyMode;
        public readonly bool StartWireless;
        public readonly string StartGroupBox3Text;
        public readonly int StartTrackBar;
        public readonly uint StartDisplayMode;

        public ProgramFixture()
        {
            Control.CheckForIllegalCrossThreadCalls = true;
            Environment.SetEnvironmentVariable("DLL_DRIVER_MODEL", "ED9");
            Environment.SetEnvironmentVariable("DLL_DRIVER_3G", "1");
            ui = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Form = (Form1)WaitFor(() => Window<Form1>(), 30000);
            StartCulture = Ui(() => Thread.CurrentThread.CurrentUICulture.Name);
            StartHotKeyMode = Ec(0xFF13);
            StartWireless = Ui(() => Radio("radioButtonEnableWire"));
            StartGroupBox3Text = Ui(() => Find("groupBox3").Text);
            StartTrackBar = Ui(() => ((TrackBar)Find("trackBarForbacklight")).Value);
            StartDisplayMode = Form1.VideoNumberSwitch;
        }

        /// <summary>
        /// The tray icon is removed while the X connection is still open; the program ends.
        /// </summary>
        public void Dispose()
        {
            Form.BeginInvoke(new MethodInvoker(() => { Form.Dispose(); Application.ExitThread(); }));
            ui.Join(5000);
        }

        /// <summary>
        /// Runs f on the UI thread in that thread's own context (culture included), as Windows
        /// calls the hook and the window procedure.
        /// </summary>
        public T Ui<T>(Func<T> f)
        {
            using (ExecutionContext.SuppressFlow())
            {
                return (T)Form.Invoke(f);
            }
        }

        public void Ui(Action f)
        {
            Ui(() => { f(); return 0; });
        }

        /// <summary>
        /// One low-level key event through the hook that Form1 installed; true when swallowed.
        /// </summary>
        public bool Key(int scanCode, int flags)
        {
            return Ui(() => DeliverKey(scanCode, flags)) != 0;
        }

        public void Press(int scanCode, int flags = 0)
        {
            Key(scanCode, flags);
            Key(scanCode, flags | 0x80);
        }

        public Control Find(string name)
        {
            return Form.Controls.Find(name, true)[0];
        }

        public bool Radio(string name)
        {
            return ((RadioButton)Find(name)).Checked;
        }

        public void Click(string menuItem)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)typeof(Form1).GetField(menuItem, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
            Ui(() => item.PerformClick());
        }

        public void Message(int msg, int wParam)
        {
            MethodInfo wndProc = typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            Ui(() => wndProc.Invoke(Form, new object[] { System.Windows.Forms.Message.Create(Form.Handle, msg, (IntPtr)wParam, IntPtr.Zero) }));
        }

        public static T Window<T>() where T : Form
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && form.IsHandleCreated)
                    {
                        return (T)form;
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            return null;
        }

        /// <summary>
        /// A controller byte, read through the driver calls that Form1 declares.
        /// </summary>
        public static byte Ec(int address)
        {
            Form1.Driver_InitializeWinIo();
            Form1.Driver_SetPortByteVal(0x221, (byte)(address >> 8));
            Form1.Driver_SetPortByteVal(0x222, (byte)address);
            return Form1.Driver_GetPortByteVal(0x223);
        }

        public static void SetEc(int address, byte value)
        {
            Form1.Driver_InitializeWinIo();
            Form1.Driver_SetPortByteVal(0x221, (byte)(address >> 8));
            Form1.Driver_SetPortByteVal(0x222, (byte)address);
            Form1.Driver_SetPortByteVal(0x223, value);
        }

        public static int BacklightLevel()
        {
            return ((int)Form1.Driver_GetPCIDevData(0, 0, 0xF4, 2) - 6) / 24;
        }

        public static void SetBacklightLevel(int level)
        {
            Form1.Driver_SetPCIDevData(0, 0, 0xF4, 2, (ulong)(level * 24 + 6));
        }

        public static object WaitFor(Func<object> f, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            object result;
            while ((result = f()) == null || false.Equals(result))
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return result;
                }
                Thread.Sleep(50);
            }
            return result;
        }

        /// <summary>
        /// The program started the README's way in a child process (the host stand-in), its
        /// standard error collected.
        /// </summary>
        public static Process StartHost(string model, StringBuilder errors)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Path.GetDirectoryName(typeof(ProgramFixture).Assembly.Location), "WindowsHost.exe"));
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables.Remove("DLL_DRIVER_3G");
            start.EnvironmentVariables.Remove("DLL_DRIVER_MODEL");
            if (model != null)
            {
                start.EnvironmentVariables["DLL_DRIVER_MODEL"] = model;
            }
            Process host = Process.Start(start);
            host.ErrorDataReceived += (s, e) => { lock (errors) { errors.AppendLine(e.Data); } };
            host.BeginErrorReadLine();
            return host;
        }

        /// <summary>
        /// Registers a modem client under Uninstall whose DisplayIcon is a script that creates
        /// the marker file; returns the marker's path, not yet existing.
        /// </summary>
        public static string InstallClient(string name, string marker)
        {
            marker = Path.Combine(Path.GetTempPath(), marker);
            string script = marker + ".sh";
            File.Delete(marker);
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Uninstall + name).SetValue("DisplayIcon", script);
            return marker;
        }

        /// <summary>
        /// Records that many "Plug and Play Monitor" devices under the test enumerator, which
        /// the caller deletes again.
        /// </summary>
        public static Microsoft.Win32.RegistryKey AddMonitors(int count)
        {
            Microsoft.Win32.RegistryKey monitors = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Enum);
            for (int i = 0; i < count; i++)
            {
                monitors.CreateSubKey("MONITOR\\" + i).SetValue("DeviceDesc", "Plug and Play Monitor");
            }
            return monitors;
        }

        /// <summary>
        /// Whether the child ended in time; one that did not is killed.
        /// </summary>
        public static bool Exited(Process host, int milliseconds)
        {
            if (host.WaitForExit(milliseconds))
            {
                return true;
            }
            host.Kill();
            return false;
        }

        public static bool WaitForLine(StringBuilder errors, string line, int milliseconds)
        {
            return (bool)WaitFor(() => { lock (errors) { return errors.ToString().Contains(line); } }, milliseconds);
        }

        public static string Xdotool(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process xdotool = Process.Start(start))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }
    }
}
