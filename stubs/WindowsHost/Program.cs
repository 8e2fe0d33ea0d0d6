// Stand-in for Windows as the host of T9_ControlCenter.exe. It runs the program's own entry
// point on its main thread and, as Windows would, hands it input read from standard input, one
// command a line (numbers in hex):
//   key SC FLAGS   a low-level keyboard event for the installed hook (flags 0x01 extended,
//                  0x80 released); prints "swallowed" or "passed on"
//   msg MSG WPARAM a window message for Form1 (0x11, 0x16, 0x218)
// Both are delivered on the UI thread, where Windows calls the hook and the window procedure.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using T9_ControlCenter;

namespace WindowsHost
{
    static class Program
    {
        [DllImport("user32.dll")]
        static extern int DeliverKey(int scanCode, int flags);

        [DllImport("libc")]
        static extern void _exit(int status);

        [STAThread]
        static void Main()
        {
            Thread reader = new Thread(ReadCommands);
            reader.IsBackground = true;
            reader.Start();
            // Windows ends the process on exit; Mono would first run the Forms finalizers, which
            // can hang on the closed X connection, so the process ends here with its exit code.
            AppDomain.CurrentDomain.ProcessExit += delegate { _exit(Environment.ExitCode); };
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        }

        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length != 3)
                {
                    continue;
                }
                int first = int.Parse(words[1], NumberStyles.HexNumber);
                int second = int.Parse(words[2], NumberStyles.HexNumber);
                Form1 form = WaitForForm1();
                if (words[0] == "key")
                {
                    int result = (int)form.Invoke(new Func<int>(() => DeliverKey(first, second)));
                    Console.WriteLine(result != 0 ? "swallowed" : "passed on");
                }
                else if (words[0] == "msg")
                {
                    MethodInfo wndProc = typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                    form.Invoke(new MethodInvoker(() => wndProc.Invoke(form, new object[] { Message.Create(form.Handle, first, (IntPtr)second, IntPtr.Zero) })));
                }
            }
        }

        /// <summary>
        /// Input waits until the program has created its window (after its 8 s start).
        /// </summary>
        static Form1 WaitForForm1()
        {
            while (true)
            {
                try
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is Form1 && form.IsHandleCreated)
                        {
                            return (Form1)form;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
                Thread.Sleep(100);
            }
        }
    }
}
