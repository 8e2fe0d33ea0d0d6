/*
 * Runs a tray-resident control panel that drives laptop hardware through a native port, PCI and
 * memory access library, and reacts to hotkeys caught by a global low-level keyboard hook. The
 * constructor builds the form, waits eight seconds, then calls Hook_Start. Hook_Start checks a
 * platform string read from firmware memory, writes a nine-byte port sequence, installs the hook
 * and loads the wireless, bluetooth, touchpad and backlight states into static fields.
 * KeyBoardHookProc swallows a fixed set of scan codes; many of them read or change a device state,
 * show a per-pixel alpha popup bitmap and restart a 700 ms timer that hides it. The display hotkey
 * instead cycles a choice in a selection form and applies it when a second timer runs out. The
 * Apply and OK buttons push the radio and trackbar values to the hardware, while the exit menu,
 * window close and session-end messages store the backlight level in a CMOS byte.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using Microsoft.Win32;
using CoreAudioApi;
using T9_ControlCenter.Properties;

namespace T9_ControlCenter
{
    public class Form1: Form
    {
        #region 类和结构
        /// <summary>
        /// Managed mirror of the Win32 DEVMODE, used by ChangeResolution. The field order and the
        /// two fixed 32-character strings must match the native layout, because dmSize is taken
        /// from Marshal.SizeOf and CharSet.Auto picks the wide-character form on NT systems. The
        /// position, orientation and fixed-output fields sit where the native struct keeps its
        /// shared printer settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public DMDO dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
            /// <summary>
            /// Bits for dmFields. ChangeResolution sets all four so that the system reads the
            /// width, height, colour depth and refresh rate it fills in.
            /// </summary>
            public const int DM_DISPLAYFREQUENCY = 0x400000;
            public const int DM_PELSWIDTH = 0x80000;
            public const int DM_PELSHEIGHT = 0x100000;
            public const int DM_BITSPERPEL = 0x40000;
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
        };

        public enum DMDO
        {
            DEFAULT = 0,
            D90 = 1,
            D180 = 2,
            D270 = 3
        }

        /// <summary>
        /// Callback signature handed to SetWindowsHookEx. KeyBoardHookProc matches it and returns
        /// either CallNextHookEx's result or 1.
        /// </summary>
        public delegate int HookProc(int nCode, Int32 wParam, IntPtr lParam);
        /// <summary>
        /// 定义结构体KBDLLHOOKSTRUCT用来从参数中提取返回的键盘数据
        /// </summary>

        [StructLayout(LayoutKind.Sequential)]
        public class KeyBoardHookStruct
        {
            /// <summary>
            /// 虚拟键值
            /// </summary>
            public int vkCode;
            /// <summary>
            /// 扫描码
            /// </summary>
            public int scanCode;
            /// <summary>
            /// 标志
            /// </summary>
            public int flags;
            /// <summary>
            /// 消息时间
            /// </summary>
            public int time;
            /// <summary>
            /// 专门的附加信息
            /// </summary>
            public int dxExtraInfo;
        }

        #region Moniter
        public struct S3DSPVERSION
        {
            public uint cbSize;
            public uint dwXRes;
            public uint dwYRes;
            public uint dwBpp;
            public uint dwRefreshRate;
        }

        public struct S3DSPSETTINGS
        {
            public uint dwSettingFlags;
            public uint dwDispDevBits;
            public uint dwTVStandard;
            public uint dwTVPort;
        }
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造
        /// </summary>
        public Form1() 
        {
            // Whatever escapes setup is shown in a message box and the form is still created.
            // Hook_Start catches its own exceptions and ends the process itself.
            try
            {
                InitializeComponent();
                // The UI culture is forced before ApplyResource, so the resource manager looks up
                // the zh-CHS resources first whatever the system language is.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("zh-CHS");
                ApplyResource();
                // Blocks the UI thread for eight seconds before the timers and the hook are set
                // up, and the form does not respond during this wait.
                System.Threading.Thread.Sleep(8000);
                // Both timers run their Elapsed handlers on this form's thread through
                // SynchronizingObject and are left stopped here. timerforshowwindow and
                // timerfordisplaywindow start them on demand, and each handler stops its own timer
                // when its counter is already zero.
                windowTimer.Elapsed += new ElapsedEventHandler(windowTimer_Elapsed);
                windowTimer.AutoReset = true;
                windowTimer.SynchronizingObject = this;
                windowTimer.Enabled = true;
                windowTimer.Stop();

                displayTimer.Elapsed += new ElapsedEventHandler(displayTimer_Elapsed);
                displayTimer.AutoReset = true;
                displayTimer.SynchronizingObject = this;
                displayTimer.Enabled = true;
                displayTimer.Stop();
                // Hook_Start must run before CheckDevice. It initializes the driver and sets
                // IsVista, which CheckDevice uses to turn the monitor count into
                // VideoNumberSwitch.
                Hook_Start();
                CheckDevice();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 退出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            byte l_blight;

            // Level 0 to 10 maps to 5 to 255 in steps of 25, e.g. level 4 gives 105. Every place
            // that stores the level at CMOS index 0xf2 uses this same formula.
            l_blight = (byte)(backlight * 25 + 5);

            WriteCmos_D8D9T11(0xf2, l_blight);

            // Hook_Clear writes the port sequence back and removes the hook before the process
            // ends. The tray icon is hidden explicitly because Environment.Exit ends the process
            // without disposing the form.
            Hook_Clear();
            D9notifyIcon.Visible = false;
            System.Environment.Exit(0);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            byte l_blight;

            l_blight = (byte)(backlight * 25 + 5);

            WriteCmos_D8D9T11(0xf2, l_blight);

            // Cancelling the close keeps the process and the hook alive, so closing the window
            // only hides it. The program ends through Environment.Exit, from the exit menu,
            // session-end messages or Hook_Start failures.
            e.Cancel = true;
            this.Hide();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fs3.SetVersion(Application.ProductVersion);
            fs3.Show();
        }

        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Refreshes the radio buttons from the static states the hook keeps current and copies
            // the trackbar value into backlight before showing. Clearing bHide stops
            // Form1_Activated from hiding the form again.
            UpdateUI(WLanState, BToothState, TPadState);
            backlight = (byte)trackBarForbacklight.Value;
            bHide = false;
            base.Show();
        }

        private void Form1_Activated(object sender, EventArgs e)
        {
            // bHide starts true, so any activation before the Show menu item is used hides the
            // form at once and keeps the window out of sight while the app lives in the tray.
            if (bHide == true)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Re-applies localized text and layout from the Form1 resources after the culture change
        /// in the constructor. It covers the top-level controls, the context menu items with their
        /// direct children, and the form itself. Each group runs in its own try, so a failure such
        /// as an item that does not cast to ToolStripMenuItem skips only the rest of that group.
        /// </summary>
        private void ApplyResource()
        {
            System.ComponentModel.ComponentResourceManager res = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            try
            {
                foreach (Control ctl in this.Controls)
                {
                    res.ApplyResources(ctl, ctl.Name);
                }
            }
            catch
            {
            }

            try
            {
                foreach (ToolStripMenuItem item in D9contextMenuStrip.Items)
                {
                    res.ApplyResources(item, item.Name);
                    foreach (ToolStripMenuItem subItem in item.DropDownItems)
                    {
                        res.ApplyResources(subItem, subItem.Name);
                    }
                }
            }
            catch
            {
            }

            try
            {
                res.ApplyResources(this, "$this");
            }
            catch
            {
            }
        }

        #endregion

        #region 修改显示分辨率函数
        [DllImport("user32.dll", CharSet = CharSet.Auto)]

        static extern int ChangeDisplaySettings([In] ref DEVMODE lpDevMode, int dwFlags);
        /// <summary>
        /// Changes the primary display mode only when the requested width or height differs from
        /// the current bounds. A repeat call with the same size does nothing, and a different
        /// frequency or depth alone does not trigger a change. Flags 0 asks ChangeDisplaySettings
        /// to apply the mode dynamically without saving it to the registry.
        /// </summary>
        private void ChangeResolution(int width, int height, int frequency, int bitsperpel)
        {
            DEVMODE dm;
            if(width!=Screen.PrimaryScreen.Bounds.Width || height!=Screen.PrimaryScreen.Bounds.Height)
            {
                dm = new DEVMODE();
                dm.dmBitsPerPel = bitsperpel;
                // dmSize must hold the marshalled size of the struct so the API can tell which
                // DEVMODE layout it was given.
                dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                dm.dmPelsWidth = width;
                dm.dmPelsHeight = height;
                dm.dmDisplayFrequency = frequency;
                dm.dmFields = DEVMODE.DM_PELSWIDTH | DEVMODE.DM_PELSHEIGHT | DEVMODE.DM_BITSPERPEL | DEVMODE.DM_DISPLAYFREQUENCY;
                ChangeDisplaySettings(ref dm, 0);
            }

        }
        #endregion

        #region 获得硬件信息
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        public const uint WM_SYSCOMMAND = 0x0112;
        public const uint SC_MONITORPOWER = 0xF170;
        /// <summary>
        /// 设备的实例信息
        /// </summary>
        public static HardwareInfo hwi = new HardwareInfo();

        /// <summary>
        /// VideoNumberSwitch selects which option list CheckDevice builds and how
        /// timerfordisplaywindow cycles. CheckDevice resets it and then sets 1 or 3, and
        /// DisplayChange_D8D9 writes to the hardware only when it is 3. VideoNumber holds the raw
        /// monitor count from the last scan.
        /// </summary>
        public static uint VideoNumberSwitch = 0;
        public static uint VideoNumber = 0;
        /// <summary>
        /// Index of the display option currently chosen. timerfordisplaywindow advances it, and
        /// displayTimer_Elapsed overwrites it from the list selection.
        /// </summary>
        public static int PicAndSelenumber = 0;

        /// <summary>
        /// Picks how CheckDevice shows groupBox3: 0 hides it, 1 gives it the bluetooth title and 2
        /// the 3G title. GetDeviceID only assigns 2 and never resets it, so the value survives a
        /// later scan that finds no modem bit.
        /// </summary>
        public static int DeviceNumber = 0;
        /// <summary>
        /// 是否有蓝牙设备
        /// </summary>
        public static bool IsBlueToothExist = false;
        /// <summary>
        /// 是否有Modem设备
        /// </summary>
        public static bool IsModem3GExist = false;

        /// <summary>
        /// 允许运行的版本
        /// </summary>
        public static string VersionAtom = "ED9,ED8,EYD,EG9,EL9,EJ7,ECA,EQA,EH7,EL5";
        /// <summary>
        /// Popup used for every hotkey feedback bitmap. SetPerPixelBitmapFilename loads and places
        /// it, and windowTimer hides it.
        /// </summary>
        MyPerPixelAlphaForm GDIForm = new MyPerPixelAlphaForm();
        /// <summary>
        /// Holds the display-option list that CheckDevice fills and that the display hotkey and
        /// button cycle through.
        /// </summary>
        Form2 fs2 = new Form2();
        Form3 fs3 = new Form3();
        //Timer for wirelan/bluetooth/bright/etc
        System.Timers.Timer windowTimer = new System.Timers.Timer(700);
        /// <summary>
        /// 按键后提示窗口自动隐藏的计数
        /// </summary>
        public static int timerforwindow = 0;

        //Timer for display mode switch
        System.Timers.Timer displayTimer = new System.Timers.Timer(700);
        /// <summary>
        /// 切换显示模式后自动切换至刚才选择的模式的计数
        /// </summary>
        public static int timerfordisplay = 0;

        #endregion

        #region 消息处理
        /// <summary>
        /// Bit tested in KeyBoardHookStruct.flags. The actions run only when it is set, but
        /// matching events are swallowed either way.
        /// </summary>
        private const int KeyPressMark = 128;
        /// <summary>
        /// Handle from SetWindowsHookEx, where 0 means no hook is installed. Hook_Start checks it
        /// to avoid a second install, and Hook_Clear resets it after unhooking.
        /// </summary>
        static int hHook = 0;
        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code holds the
        /// callback. A delegate that was only passed to SetWindowsHookEx could be
        /// garbage-collected, and the next key event would then call into freed code.
        /// </summary>
        private HookProc KeyBoardHookProcedure;

        /// <summary>
        /// 键盘钩子回调
        /// </summary>
        /// <param name="nCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        public int KeyBoardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            if (nCode < 0) //表示钩子应当准备参加钩子队列，然后进行下一个操作。同时该参数的值也是传递到后面钩子的HC_值。
                return CallNextHookEx(hHook, nCode, wParam, lParam);
            // lParam points to the native hook record, and PtrToStructure copies it into a new
            // KeyBoardHookStruct so its fields can be tested.
            KeyBoardHookStruct k = (KeyBoardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyBoardHookStruct));
            // Fourteen scan codes are claimed: 0x20, 0x30 and 0x2E only with flag bit 0 set, the
            // rest only with it clear. Any other event goes to CallNextHookEx unchanged. A claimed
            // event returns 1 whether or not KeyPressMark is set, so neither of its transitions
            // reaches other applications.
            if (((k.scanCode & 0xFF) == 0x20 && (k.flags & 0x01) == 0x01) ||
                ((k.scanCode & 0xFF) == 0x30 && (k.flags & 0x01) == 0x01) ||
                ((k.scanCode& 0xFF) == 0x2E && (k.flags & 0x01) ==  0x01)   ||
                ((k.scanCode & 0xFF) == 0x64 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x59 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x5A && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x67 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x70 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x71 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x5B && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x65 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x66 && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x5F && (k.flags & 0x01) == 0x00) ||
                ((k.scanCode & 0xFF) == 0x6D && (k.flags & 0x01) == 0x00))
            {
                if ((k.flags & (KeyPressMark)) != 0)
                {
                    // Only the low byte of scanCode is compared, the same way as in the filter
                    // above.
                    switch (k.scanCode & 0xFF)
                    {
                        // GetXPorVISTAMute returns true while sound is audible. In that case the
                        // first branch mutes and shows a fixed bitmap; otherwise the second branch
                        // unmutes and shows the bitmap for the current volume.
                        case 0x20:
                            {
                                if (GetXPorVISTAMute(IsVista))
                                {
                                    SetXPorVISTAMute(IsVista, false);
                                    SetPerPixelBitmapFilename(Resources.音量按钮_静音_);
                                    if (fs2.Visible == true)
                                    {
                                        fs2.Hide();
                                    }
                                    GDIForm.Show();
                                    timerforshowwindow();
                                }
                                else
                                {
                                    SetXPorVISTAMute(IsVista, true);
                                    GetVolumenumber((int)GetXPorVISTAVolume(IsVista));
                                    timerforshowwindow();
                                }
                            }
                            break;
                        // Unmutes first, then lowers the volume by 10 points from the value just
                        // read. The bitmap comes from a fresh read, so it shows the clamped
                        // result, e.g. 5 becomes 0 on the Vista path.
                        case 0x2E:
                            {
                                {
                                    SetXPorVISTAMute(IsVista, true);
                                    SetXPorVISTAVolumeSub(IsVista, GetXPorVISTAVolume(IsVista));
                                    GetVolumenumber((int)GetXPorVISTAVolume(IsVista));
                                    timerforshowwindow();
                                }
                            }
                            break;
                        // Same steps as the lowering key but adds 10, so on the Vista path 95
                        // becomes 100, not 105.
                        case 0x30:
                            {
                                {
                                    SetXPorVISTAMute(IsVista, true);
                                    SetXPorVISTAVolumeAdd(IsVista, GetXPorVISTAVolume(IsVista));
                                    GetVolumenumber((int)GetXPorVISTAVolume(IsVista));
                                    timerforshowwindow();
                                }
                            }
                            break;
                        // Backlight step in mode 1: reads the level, moves the PCI register down
                        // one step of 24, pauses 1 ms and reads again. backlight, the popup, the
                        // trackbar and the CMOS copy then all follow what the hardware now holds.
                        case 0x59:
                            BackLightStateForD9(ref backlight);
                            SetBackLightForD9(backlight, 1);
                            Thread.Sleep(1);
                            BackLightStateForD9(ref backlight);
                            GetBacklightnumber(backlight);
                            trackBarForbacklight.Value = backlight;
                            byte l_blight;
                            l_blight = (byte)(backlight * 25 + 5);
                            
                            WriteCmos_D8D9T11(0xf2, l_blight);

                            timerforshowwindow();
                            break;
                        // Same sequence as case 0x59 but in mode 0, which moves the register up
                        // one step, capped at level 10. Here the popup timer is restarted before
                        // the trackbar and CMOS are updated.
                        case 0x64:
                            BackLightStateForD9(ref backlight);
                            SetBackLightForD9(backlight, 0);
                            Thread.Sleep(1);
                            BackLightStateForD9(ref backlight);
                            GetBacklightnumber(backlight);
                            timerforshowwindow();
                            trackBarForbacklight.Value = backlight;
                            l_blight = (byte)(backlight * 25 + 5);

                            WriteCmos_D8D9T11(0xf2, l_blight);
                            
                            break;
                        // Reads the wireless bit after a 1 ms pause and reports it. Nothing in
                        // this case writes the bit, so the popup and the radio buttons show
                        // whatever the bit currently holds.
                        case 0x65:
                            //thread wirelan state
                            Thread.Sleep(1);
                            WireLanState_D8D9(ref WLanState);
                            if (WLanState == true)
                            {
                                SetPerPixelBitmapFilename(Resources.无线装置_开启_);

                                if (fs2.Visible == true)
                                {
                                    fs2.Hide();
                                }
                                GDIForm.Show();
                                timerforshowwindow();
                            }
                            else
                            {
                                SetPerPixelBitmapFilename(Resources.无线装置_关闭_);

                                if (fs2.Visible == true)
                                {
                                    fs2.Hide();
                                }

                                GDIForm.Show();
                                timerforshowwindow();
                            }
                            UpdateUI(WLanState, BToothState, TPadState);
                            break;
                        // Toggles Backlightenable. Turning it off writes 0 to the backlight PCI
                        // register, and turning it on writes the stored level back in mode 2.
                        // backlight itself is not changed, so the old level returns, and no popup
                        // is shown.
                        case 0x66:
                            if (Backlightenable == true)
                            {
                                Backlightenable = false;
                                Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, 0x0);
                            }
                            else
                            {
                                Backlightenable = true;
                                SetBackLightForD9(backlight, 2);
                            }
                            break;
                        // Reads the touchpad state, requests the opposite one and shows the
                        // matching bitmap. It then reads back so TPadState and the radio buttons
                        // follow the hardware. If the read returns neither 0x00 nor 0xFE,
                        // TPadState keeps its previous value and the toggle is based on that.
                        case 0x5A:
                            //thread touchpad state
                            {

                                TouchPadState_D8D9(ref TPadState);
                                if (TPadState == true)
                                {
                                    SetTouchPad_D8D9(false);
                                    SetPerPixelBitmapFilename(Resources.鼠标按钮_关闭_);
                                    if (fs2.Visible == true)
                                    {
                                        fs2.Hide();
                                    }
                                    GDIForm.Show();
                                    timerforshowwindow();
                                }
                                else
                                {
                                    SetTouchPad_D8D9(true);
                                    SetPerPixelBitmapFilename(Resources.鼠标按钮_开启_);
                                    if (fs2.Visible == true)
                                    {
                                        fs2.Hide();
                                    }
                                    GDIForm.Show();
                                    timerforshowwindow();
                                }
                                TouchPadState_D8D9(ref TPadState);
                                UpdateUI(WLanState, BToothState, TPadState);
                                break;
                            }
                        // The monitor scan and list rebuild run only while the selection form is
                        // hidden, so presses while it is shown just advance the choice.
                        case 0x71:
                            {
                                if (fs2.Visible == false)
                                {
                                    CheckDevice();
                                }
                                timerfordisplaywindow();
                            }
                            break;
                        // If bluetooth was detected, reports the bluetooth bit. Then, only when a
                        // 3G modem was detected, it reads the same bit again through
                        // BlueToothState_D8D9 and shows _3Gon or _3Goff. The two version branches
                        // below run identical steps.
                        case 0x70:
                            {
                                if (IsBlueToothExist == true)
                                {
                                    Thread.Sleep(5);
                                    BlueToothState_D8D9(ref BToothState);
                                    if (BToothState == true)
                                    {
                                        SetPerPixelBitmapFilename(Resources.蓝牙按钮_开启_);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    else
                                    {
                                        SetPerPixelBitmapFilename(Resources.蓝牙按钮_关闭_);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    UpdateUI(WLanState, BToothState, TPadState);
                                }
                                // Without a modem the case ends here. With one, control enters one
                                // of two branches that each end in their own break.
                                if (IsModem3GExist == false)
                                    break;
                                //EQAFAMILY_3G
                                if (GetVersion(3).Contains("EQA") == true || GetVersion(3).Contains("EL5") == true)
                                {
                                    Thread.Sleep(5);
                                    BlueToothState_D8D9(ref BToothState);
                                    if (BToothState == true)
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Gon);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    else
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Goff);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    UpdateUI(WLanState, BToothState, TPadState);
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(5);
                                    BlueToothState_D8D9(ref BToothState);
                                    if (BToothState == true)
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Gon);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    else
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Goff);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    UpdateUI(WLanState, BToothState, TPadState);
                                    break;
                                }
                            }

                        // Same as case 0x64: mode 0 moves the register up one step, capped at
                        // level 10.
                        case 0x5B://backlight down
                            {
                                {
                                    BackLightStateForD9(ref backlight);
                                    SetBackLightForD9(backlight, 0);
                                    Thread.Sleep(1);
                                    BackLightStateForD9(ref backlight);
                                    GetBacklightnumber(backlight);
                                    timerforshowwindow();
                                    trackBarForbacklight.Value = backlight;

                                    l_blight = (byte)(backlight * 25 + 5);

                                    WriteCmos_D8D9T11(0xf2, l_blight);
                                }
                            }
                            break;
                        // Same as case 0x59: mode 1 moves the register down one step, stopping at
                        // level 0.
                        case 0x67://backlight up
                            {
                                BackLightStateForD9(ref backlight);
                                SetBackLightForD9(backlight, 1);
                                Thread.Sleep(1);
                                BackLightStateForD9(ref backlight);
                                GetBacklightnumber(backlight);
                                timerforshowwindow();
                                trackBarForbacklight.Value = backlight;

                                l_blight = (byte)(backlight * 25 + 5);

                                WriteCmos_D8D9T11(0xf2, l_blight);
                            }
                            break;

                        // RunClient tries up to three uninstall entries and starts the first one
                        // found; if none exists nothing happens.
                        case 0x6D:
                            // launch the modem client
                            RunClient();
                            break;
                        // Acts only when a modem is present and the version string contains EQA or
                        // EL5; otherwise the key is swallowed with no effect. Modem3GState goes
                        // into UpdateUI's bluetooth slot, matching CheckDevice giving groupBox3
                        // the 3G title when DeviceNumber is 2.
                        case 0x5F:// 3G state
                            if (IsModem3GExist == true)
                            {
                                //EQAFAMILY_3G
                                if (GetVersion(3).Contains("EQA")==true || GetVersion(3).Contains("EL5") == true)
                                {
                                    Thread.Sleep(5);
                                    G3State_D8D9(ref Modem3GState);
                                    if (Modem3GState == true)
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Gon);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    else
                                    {
                                        SetPerPixelBitmapFilename(Resources._3Goff);
                                        if (fs2.Visible == true)
                                        {
                                            fs2.Hide();
                                        }
                                        GDIForm.Show();
                                        timerforshowwindow();
                                    }
                                    UpdateUI(WLanState, Modem3GState, TPadState);
                                    break;
                                }
                            }
                            break;
                    }
                }
                // The nonzero return keeps the claimed key from the rest of the hook chain and
                // from the focused window.
                return 1;
            }

            else
            {
                return CallNextHookEx(hHook, nCode, wParam, lParam);
            }
        }
        
        
        #region Change to GDI Bitmap
        /// <summary>
        /// Loads a bitmap into the popup with 200 as the second argument and places it at x =
        /// (working width - 374) / 2 and 130 pixels above the bottom of the working area. For
        /// example, a 1024x570 working area gives (325, 440). Layout errors are swallowed, but the
        /// swap below still runs, disposing the previous bitmap and keeping the new one for the
        /// next call.
        /// </summary>
        private void SetPerPixelBitmapFilename(System.Drawing.Bitmap file)
        {
            try
            {
                GDIForm.SetBitmap(file,200);

                Rectangle l_rete = Screen.PrimaryScreen.WorkingArea;
                int height = l_rete.Height - 130;
                int width = (l_rete.Width - 374) / 2;

                GDIForm.Location = new Point(width, height);
            }
            catch
            {
            }
            if (bitmap != null) {
                bitmap.Dispose();
            }
            bitmap = file;
        }

        /// <summary>
        /// Maps a volume percentage to one of eleven resource bitmaps in bands of ten. 0 or below
        /// picks the first, 1 to 10 the next, and above 90 the last; e.g. 45 lands in the band
        /// above 40 up to 50. Every band hides the selection form before showing the popup.
        /// </summary>
        private void GetVolumenumber(float buffer)
        {
            if (buffer > 0 && buffer <= 10)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_一级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 10 && buffer <= 20)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_二级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 20 && buffer <= 30)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_三级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 30 && buffer <= 40)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_四级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 40 && buffer <= 50)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_五级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 50 && buffer <= 60)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_六级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 60 && buffer <= 70)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_七级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 70 && buffer <= 80)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_八级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 80 && buffer <= 90)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_九级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer > 90)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_十级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
            else if (buffer <= 0)
            {
                SetPerPixelBitmapFilename(Resources.音量按钮_0级_);
                if (fs2.Visible == true)
                {
                    fs2.Hide();
                }
                GDIForm.Show();
            }
        }

        /// <summary>
        /// Shows the resource bitmap for backlight level 0 to 10. Any other value matches no case
        /// and leaves the popup untouched.
        /// </summary>
        private void GetBacklightnumber(byte blight)
        {
            switch (blight)
            {
                case 0:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_关闭_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 1:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_一级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 2:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_二级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 3:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_三级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 4:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_四级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 5:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_五级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 6:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_六级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 7:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_七级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 8:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_八级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 9:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_九级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                case 10:
                    SetPerPixelBitmapFilename(Resources.亮度按钮_十级_);

                    if (fs2.Visible == true)
                    {
                        fs2.Hide();
                    }

                    GDIForm.Show();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 是否操作系统是Vista
        /// <summary>
        /// Names the OS from Environment.OSVersion. Every 6.x version reports "Windows Vista",
        /// while major versions above 6 and unmatched minor numbers give "Unknown". Hook_Start
        /// compares this text to set IsVista, so on "Unknown" IsVista keeps its earlier value.
        /// </summary>
        private string GetOperationSystemInformation()
        {
            OperatingSystem OS = Environment.OSVersion;
            String osName = "Unknown";
            switch (OS.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (OS.Version.Minor)
                    {
                        case 0: osName = "Windows 95";
                            break;
                        case 10: osName = "Windows 98";
                            break;
                        case 90: osName = "Windows ME";
                            break;
                    }
                    break;

                case PlatformID.Win32NT:
                    switch (OS.Version.Major)
                    {
                        case (3): osName = "Windows NT 3.51";
                            break;
                        case (4): osName = "Windows NT 4";
                            break;
                        case (5):
                            if (OS.Version.Minor == 0) osName = "Windows 2000";
                            if (OS.Version.Minor == 1) osName = "Windows XP";
                            if (OS.Version.Minor == 2) osName = "Windows Server 2003";
                            break;
                        case (6): osName = "Windows Vista";
                            break;
                    }
                    break;
            }
            return osName;
        }
        #endregion

        #region 获取设备的信息
        /// <summary>
        /// Writes 0x58 under index 0x10 (0xFF to 0x221, 0x10 to 0x222, 0x58 to 0x223), waits 1 ms,
        /// then selects index 0x12 and reads its byte from 0x223. Bit 0 of that byte is the state.
        /// When the driver cannot be initialized it returns false and leaves State untouched.
        /// </summary>
        private bool WireLanState_D8D9(ref bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x10);
                Driver_SetPortByteVal(0x223, 0x58);
                Thread.Sleep(1);
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x12);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                if ((TEMP_BYTES & 1) == 1)
                {
                    State = true;
                }
                else
                {
                    State = false;
                }
                return true;
            }
            else
            {
                return false;
            }			   
        }
        /// <summary>
        /// Same read sequence as WireLanState_D8D9 but takes bit 1 (mask 2). SetBlueTooth_D8D9
        /// changes that same bit.
        /// </summary>
        private bool BlueToothState_D8D9(ref bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x10);
                Driver_SetPortByteVal(0x223, 0x58);
                Thread.Sleep(1);
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x12);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                if ((TEMP_BYTES & 2) == 2)
                {
                    State = true;
                }
                else
                {
                    State = false;
                }
                return true;
            }
            else
            {
                return false;
            }			   
        }

        /// <summary>
        /// Writes 0xF4 to port 0x221 instead of 0xFF and reads index 0xE9 directly, with no earlier
        /// write under index 0x10 and no pause. Bit 7 (0x80) gives the state.
        /// </summary>
        private bool G3State_D8D9(ref bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xF4);
                Driver_SetPortByteVal(0x222, 0xE9);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                if ((TEMP_BYTES & 0x80) == 0x80)
                {
                    State = true;
                }
                else
                {
                    State = false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes 0x35 under index 0x10, waits 1 ms and reads the byte under index 0x12, where 0x00
        /// means on and 0xFE off.
        /// </summary>
        private bool TouchPadState_D8D9(ref bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x10);
                Driver_SetPortByteVal(0x223, 0x35);
                Thread.Sleep(1);
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x12);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                // Only 0x00 and 0xFE change State. Any other byte leaves the caller's value as it
                // was, while the method still returns true.
                if (TEMP_BYTES == 0x00)
                {
                    State = true;
                }
                else if (TEMP_BYTES == 0xFE)
                {
                    State = false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Converts the register byte to a level with (register - 6) / 24 in int arithmetic, e.g.
        /// 78 gives 3 and 246 gives 10. Values 0 to 29 give 0 because the division truncates toward
        /// zero. If the driver cannot be initialized, Value is left as it was.
        /// </summary>
        private void BackLightStateForD9(ref byte Value)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Value = (byte)Driver_GetPCIDevData(0x0, 0x0, 0xF4, 0x2);
                Value = (byte)((Value - 6) / 24);
            }
        }
        #endregion

        #region 设置设备
        /// <summary>
        /// Writes the backlight register, which stores level n as n*24 + 6. Mode 0 adds one step
        /// but writes 246 (level 10) once the sum would pass 222. Mode 1 subtracts one step but
        /// writes 6 (level 0) when the result would fall below 6. Mode 2 writes the level as given,
        /// and any other mode writes nothing. E.g. in mode 0, level 8 gives 222 and level 9 gives
        /// 246.
        /// </summary>
        private void SetBackLightForD9(byte Value, int number)
        {
            if (Driver_InitializeWinIo() == true)
            {
                switch (number)
                {
                    case 0:
                        {
                            if ((Value * 24 + 6 + 24) <= 6 + 24 * 9)
                            {
                                Value = (byte)((Value * 24 + 6) + 24);
                                Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, Value);
                            }
                            else
                            {
                                Value = (6 + 24 * 10);
                                Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, Value);
                            }
                        }
                        break;
                    case 1:
                        {
                            if ((Value * 24 + 6 - 24) >= 6)
                            {
                                Value = (byte)((Value * 24 + 6) - 24);
                                Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, Value);
                            }
                            else
                            {
                                Value = 6;
                                Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, Value);
                            }
                        }
                        break;
                    case 2:
                        Value = (byte)((Value * 24 + 6));
                        Driver_SetPCIDevData(0x0, 0x0, 0xF4, 0x2, Value);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Read-modify-write of bit 0. It reads the byte under index 0x12 as WireLanState_D8D9 does
        /// and sets the bit or clears it with mask 0xFE, e.g. 0x03 becomes 0x02. It writes the byte
        /// back under index 0x12, then writes 0x59 under index 0x10. It returns true when the three
        /// write-back calls succeed; the last three writes are not checked.
        /// </summary>
        private bool SetWireLan_D8D9(bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x10);
                Driver_SetPortByteVal(0x223, 0x58);
                Thread.Sleep(1);
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x12);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                if (State == true)
                    TEMP_BYTES |= 1;
                else
                    TEMP_BYTES &= (255 - 1);

                if (Driver_SetPortByteVal(0x221, 0xFF) == true &&
                    Driver_SetPortByteVal(0x222, 0x12) == true &&
                    Driver_SetPortByteVal(0x223, TEMP_BYTES) == true)
                {
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x10);
                    Driver_SetPortByteVal(0x223, 0x59);
                    return true;
                }
                else { return false; }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same read-modify-write as SetWireLan_D8D9 but on bit 1, so the wireless bit in the same
        /// byte is kept. Clearing uses mask 0xFD.
        /// </summary>
        private bool SetBlueTooth_D8D9(bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x10);
                Driver_SetPortByteVal(0x223, 0x58);
                Thread.Sleep(1);
                Driver_SetPortByteVal(0x221, 0xFF);
                Driver_SetPortByteVal(0x222, 0x12);
                byte TEMP_BYTES = Driver_GetPortByteVal(0x223);
                if (State == true)
                    TEMP_BYTES |= 2;
                else
                    TEMP_BYTES &= (255 - 2);

                if (Driver_SetPortByteVal(0x221, 0xFF) == true &&
                    Driver_SetPortByteVal(0x222, 0x12) == true &&
                    Driver_SetPortByteVal(0x223, TEMP_BYTES) == true)
                {
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x10);
                    Driver_SetPortByteVal(0x223, 0x59);
                    return true;
                }
                else { return false; }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes 0x36 under index 0x10, then 0xA0 (on) or 0xA1 (off) under index 0x12, with no
        /// read-back or pause. It returns true whenever the driver initializes, whatever the
        /// individual writes return.
        /// </summary>
        private bool SetTouchPad_D8D9(bool State)
        {
            if (Driver_InitializeWinIo() == true)
            {
                if (State == true)
                {
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x10);
                    Driver_SetPortByteVal(0x223, 0x36);
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x12);
                    Driver_SetPortByteVal(0x223, 0xA0);					
                }
                else
                {
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x10);
                    Driver_SetPortByteVal(0x223, 0x36);
                    Driver_SetPortByteVal(0x221, 0xFF);
                    Driver_SetPortByteVal(0x222, 0x12);
                    Driver_SetPortByteVal(0x223, 0xA1);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #endregion


        //按钮无条件更新
        public void UpdateUI(bool wirelan, bool bluetooth, bool touchpad)
        {
            // Each pair is two radio buttons inside one group box, so checking one clears the
            // other.
            if (wirelan == true)
            {
                this.radioButtonEnableWire.Checked = true;
            }
            else
            {
                this.radioButtonDisableWire.Checked = true;
            }

            if (bluetooth == true)
            {
                this.radioButtonEnableBlue.Checked = true;
            }
            else
            {
                this.radioButtonDisableBlue.Checked = true;
            }

            if (touchpad == true)
            {
                this.radioButtonEnableTouch.Checked = true;
            }
            else
            {
                this.radioButtonDisableTouch.Checked = true;
            }
        }

        /// <summary>
        /// Writes the index to port 0x72, waits 5 ms and returns the byte read from port 0x73.
        /// Unlike WriteCmos_D8D9T11, it does not call Driver_InitializeWinIo first.
        /// </summary>
        public byte ReadCmos_D8D9T11(byte index)
        {
            byte Data = 0;

            Driver_SetPortByteVal(0x72, index);

            Thread.Sleep(5);

            Data = Driver_GetPortByteVal(0x73);

            return Data;
        }

        /// <summary>
        /// Writes the index to 0x72 and the value to 0x73. If the driver cannot be initialized,
        /// nothing is written and no error is reported. Every call site passes index 0xf2 with the
        /// level encoded as level*25 + 5.
        /// </summary>
        public void WriteCmos_D8D9T11(byte index, byte data)
        {
            if (Driver_InitializeWinIo() == true)
            {
                Driver_SetPortByteVal(0x72, index);

                Driver_SetPortByteVal(0x73, data);
            }
        }

        /// <summary>
        /// Tries Driver_InitializeWinIo up to ten times, sleeping one second after each failure,
        /// then tries once more. That makes at most eleven attempts over about ten seconds before
        /// it returns false.
        /// </summary>
        public bool InitializeDriver()
        {
            byte l_count = 0;

            while (l_count <= 9)
            {
                if (Driver_InitializeWinIo() == false)
                {
                    Thread.Sleep(1000);
                    l_count++;
                }
                else
                {
                    return true;
                }
            }

            if (Driver_InitializeWinIo() == true)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the DisplayIcon value of an entry under
        /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall as text. A missing entry or
        /// value raises inside the try and yields the marker "Not Find", which RunClient compares
        /// against. The parent keys are opened before the try, so a missing parent throws to the
        /// caller; those opened keys are closed in the finally block.
        /// </summary>
        public string FindClient(string Name)
        {
            RegistryKey PHKEY_LOCAL_MACHINE = Registry.LocalMachine;

            RegistryKey PHKEY_SOFTWARE = PHKEY_LOCAL_MACHINE.OpenSubKey("SOFTWARE");

            RegistryKey PHKEY_Microsoft = PHKEY_SOFTWARE.OpenSubKey("Microsoft");

            RegistryKey PHKEY_Windows = PHKEY_Microsoft.OpenSubKey("Windows");

            RegistryKey PHKEY_CurrentVersion = PHKEY_Windows.OpenSubKey("CurrentVersion");

            RegistryKey MyReg = PHKEY_CurrentVersion.OpenSubKey("Uninstall");

            try
            {
                using (RegistryKey l_temp = MyReg.OpenSubKey(Name))
                    return l_temp.GetValue("DisplayIcon").ToString();
            }
            catch
            {
                return "Not Find";
            }
            finally
            {
                if (MyReg != null)
                    MyReg.Close();
                PHKEY_CurrentVersion.Close();
                PHKEY_Windows.Close();
                PHKEY_Microsoft.Close();
                PHKEY_SOFTWARE.Close();
            }
        }

        /// <summary>
        /// Tests three uninstall entry names in a fixed order and starts the path from the first
        /// one that exists. FindClient runs twice for the chosen entry, once to test it and once to
        /// get the path.
        /// </summary>
        public void RunClient()
        {
            if (FindClient("C+WClient_is1") != "Not Find")
            {
                Process.Start(FindClient("C+WClient_is1"));
            }
            else if (FindClient("G3 eWalk") != "Not Find")
            {
                Process.Start(FindClient("G3 eWalk"));
            }
            else if (FindClient("Mobile Partner") != "Not Find")
            {
                Process.Start(FindClient("Mobile Partner"));
            }
        }

        /// <summary>
        /// Creates the tray icon with its three-item context menu, the backlight trackbar, three
        /// radio-button pairs and four buttons, and wires the click, Activated and FormClosing
        /// handlers. Text, sizes and positions come from the Form1 resources. ShowInTaskbar is
        /// false, so the form does not appear in the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.D9notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.D9contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.trackBarForbacklight = new System.Windows.Forms.TrackBar();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.radioButtonDisableWire = new System.Windows.Forms.RadioButton();
            this.radioButtonEnableWire = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonDisableTouch = new System.Windows.Forms.RadioButton();
            this.radioButtonEnableTouch = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButtonDisableBlue = new System.Windows.Forms.RadioButton();
            this.radioButtonEnableBlue = new System.Windows.Forms.RadioButton();
            this.btn_sure = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_apply = new System.Windows.Forms.Button();
            this.btn_displayswitch = new System.Windows.Forms.Button();
            this.D9contextMenuStrip.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarForbacklight)).BeginInit();
            this.groupBox7.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // D9notifyIcon
            // 
            this.D9notifyIcon.ContextMenuStrip = this.D9contextMenuStrip;
            resources.ApplyResources(this.D9notifyIcon, "D9notifyIcon");
            // 
            // D9contextMenuStrip
            // 
            this.D9contextMenuStrip.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.D9contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.D9contextMenuStrip.Name = "D9contextMenuStrip";
            resources.ApplyResources(this.D9contextMenuStrip, "D9contextMenuStrip");
            // 
            // showToolStripMenuItem
            // 
            resources.ApplyResources(this.showToolStripMenuItem, "showToolStripMenuItem");
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.showToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.trackBarForbacklight);
            this.groupBox4.ForeColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // trackBarForbacklight
            // 
            this.trackBarForbacklight.LargeChange = 1;
            resources.ApplyResources(this.trackBarForbacklight, "trackBarForbacklight");
            this.trackBarForbacklight.Name = "trackBarForbacklight";
            this.trackBarForbacklight.TickStyle = System.Windows.Forms.TickStyle.Both;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.radioButtonDisableWire);
            this.groupBox7.Controls.Add(this.radioButtonEnableWire);
            this.groupBox7.ForeColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // radioButtonDisableWire
            // 
            resources.ApplyResources(this.radioButtonDisableWire, "radioButtonDisableWire");
            this.radioButtonDisableWire.Name = "radioButtonDisableWire";
            this.radioButtonDisableWire.TabStop = true;
            this.radioButtonDisableWire.UseVisualStyleBackColor = true;
            // 
            // radioButtonEnableWire
            // 
            resources.ApplyResources(this.radioButtonEnableWire, "radioButtonEnableWire");
            this.radioButtonEnableWire.Name = "radioButtonEnableWire";
            this.radioButtonEnableWire.TabStop = true;
            this.radioButtonEnableWire.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonDisableTouch);
            this.groupBox2.Controls.Add(this.radioButtonEnableTouch);
            this.groupBox2.ForeColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // radioButtonDisableTouch
            // 
            resources.ApplyResources(this.radioButtonDisableTouch, "radioButtonDisableTouch");
            this.radioButtonDisableTouch.Name = "radioButtonDisableTouch";
            this.radioButtonDisableTouch.TabStop = true;
            this.radioButtonDisableTouch.UseVisualStyleBackColor = true;
            // 
            // radioButtonEnableTouch
            // 
            resources.ApplyResources(this.radioButtonEnableTouch, "radioButtonEnableTouch");
            this.radioButtonEnableTouch.Name = "radioButtonEnableTouch";
            this.radioButtonEnableTouch.TabStop = true;
            this.radioButtonEnableTouch.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButtonDisableBlue);
            this.groupBox3.Controls.Add(this.radioButtonEnableBlue);
            this.groupBox3.ForeColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // radioButtonDisableBlue
            // 
            resources.ApplyResources(this.radioButtonDisableBlue, "radioButtonDisableBlue");
            this.radioButtonDisableBlue.Name = "radioButtonDisableBlue";
            this.radioButtonDisableBlue.TabStop = true;
            this.radioButtonDisableBlue.UseVisualStyleBackColor = true;
            // 
            // radioButtonEnableBlue
            // 
            resources.ApplyResources(this.radioButtonEnableBlue, "radioButtonEnableBlue");
            this.radioButtonEnableBlue.Name = "radioButtonEnableBlue";
            this.radioButtonEnableBlue.TabStop = true;
            this.radioButtonEnableBlue.UseVisualStyleBackColor = true;
            // 
            // btn_sure
            // 
            resources.ApplyResources(this.btn_sure, "btn_sure");
            this.btn_sure.Name = "btn_sure";
            this.btn_sure.UseVisualStyleBackColor = true;
            this.btn_sure.Click += new System.EventHandler(this.btn_sure_Click);
            // 
            // btn_cancel
            // 
            resources.ApplyResources(this.btn_cancel, "btn_cancel");
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_apply
            // 
            resources.ApplyResources(this.btn_apply, "btn_apply");
            this.btn_apply.Name = "btn_apply";
            this.btn_apply.UseVisualStyleBackColor = true;
            this.btn_apply.Click += new System.EventHandler(this.btn_apply_Click);
            // 
            // btn_displayswitch
            // 
            resources.ApplyResources(this.btn_displayswitch, "btn_displayswitch");
            this.btn_displayswitch.Name = "btn_displayswitch";
            this.btn_displayswitch.UseVisualStyleBackColor = true;
            this.btn_displayswitch.Click += new System.EventHandler(this.btn_displayswitch_Click);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btn_apply);
            this.Controls.Add(this.btn_sure);
            this.Controls.Add(this.btn_displayswitch);
            this.Controls.Add(this.btn_cancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.D9contextMenuStrip.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarForbacklight)).EndInit();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Sets the counter to 1 and restarts the 700 ms timer, so the first tick decrements it and
        /// the second hides GDIForm, about 1.4 s after the latest key. Calling it again before then
        /// starts the wait over.
        /// </summary>
        private void timerforshowwindow()
        {
            timerforwindow = 1;
            windowTimer.Stop();
            windowTimer.Start();
        }

        /// <summary>
        /// This runs on the UI thread: the timer's SynchronizingObject is this form.
        /// </summary>
        private void windowTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            if (timerforwindow != 0)
            {
                timerforwindow--;
            }
            else
            {
                windowTimer.Stop();
                GDIForm.Hide();
            }
        }

        /// <summary>
        /// When the selection form is already visible, each call moves to the next option. It wraps
        /// at 3 for VideoNumberSwitch 3 or 5 and at 5 for 7, e.g. index 2 with switch 3 becomes 0,
        /// and with switch 1 the index stays 0. When the form is hidden, the current index is shown
        /// without advancing. Each handled case hides the popup, shows the form and restarts
        /// displayTimer with a count of 1; other switch values do nothing, and exceptions are
        /// swallowed.
        /// </summary>
        private void timerfordisplaywindow()
        {
            try
            {
                if (fs2.Visible == true)
                {
                    switch (VideoNumberSwitch)
                    {
                        case 0x01:
                            PicAndSelenumber = 0;
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x03:
                            PicAndSelenumber = (PicAndSelenumber + 1) % 3;
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x05:
                            PicAndSelenumber = (PicAndSelenumber + 1) % 3;
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x07:
                            PicAndSelenumber = (PicAndSelenumber + 1) % 5;
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (VideoNumberSwitch)
                    {
                        case 0x01:
                            PicAndSelenumber = 0;
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x03:
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x05:
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        case 0x07:
                            fs2.ListViewChoose(PicAndSelenumber);
                            GDIForm.Hide();
                            fs2.Show();
                            timerfordisplay = 1;
                            displayTimer.Stop();
                            displayTimer.Start();
                            break;
                        default:
                            break;
                    }
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// About 1.4 s after the last display press, stops the timer and lets the selection form
        /// write its current choice into PicAndSelenumber through the ref argument. It then hides
        /// the form and passes that choice to DisplayChange_D8D9.
        /// </summary>
        private void displayTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            if (timerfordisplay != 0)
            {
                timerfordisplay--;
            }
            else
            {
                displayTimer.Stop();
                fs2.ListViewSelect(ref PicAndSelenumber);
                fs2.Hide();
                DisplayChange_D8D9(PicAndSelenumber);
            }
        }

        /// <summary>
        /// Counts the device strings from hwi.GetAll that contain one of six Chinese or English
        /// monitor names. On Vista a count above 1 gives VideoNumberSwitch 3; elsewhere the count
        /// must be above 3; any smaller count gives 1. E.g. two monitors give 3 on Vista but 1 on
        /// XP. GetAll runs before the try, so its exceptions are not caught here.
        /// </summary>
        public void CheckDevice()
        {
            VideoNumber = 0;
            VideoNumberSwitch = 0;

            string[] devices = hwi.GetAll();
            try
            {
                foreach (string s in devices)
                {
                    if(s.Contains("即插即用监视器") == true || s.Contains("Default Monitor") == true || s.Contains("即插即用監視器") == true || 
                        s.Contains("默認監視器") == true ||s.Contains("Plug and Play Monitor") == true || s.Contains("默认监视器") == true)
                    {
                        VideoNumber++;
                    }
                }
                if(IsVista==false)
                {
                    if (VideoNumber > 3)
                    {
                        VideoNumberSwitch = 3;
                    }
                    else
                    {
                        VideoNumberSwitch = 1;
                    }
                }
                else
                {
                    if (VideoNumber > 1)
                    {
                        VideoNumberSwitch = 3;
                    }
                    else
                    {
                        VideoNumberSwitch = 1;
                    }
                }
                // Rebuilds the selection list from scratch. Switch 1 offers only option 0, and
                // switch 3 offers 0, 1 and 2. Switch 5 offers 0, 3 and 4, and switch 7 all five.
                switch (VideoNumberSwitch)
                {
                    case 0x01:
                        fs2.ClearlistView();
                        fs2.AddlistView(0, "");
                        break;
                    case 0x03:
                        fs2.ClearlistView();
                        fs2.AddlistView(0, "");
                        fs2.AddlistView(1, "");
                        fs2.AddlistView(2, "");
                        break;
                    case 0x05:
                        fs2.ClearlistView();
                        fs2.AddlistView(0, "");
                        fs2.AddlistView(3, "");
                        fs2.AddlistView(4, "");
                        break;
                    case 0x07:
                        fs2.ClearlistView();
                        fs2.AddlistView(0, "");
                        fs2.AddlistView(1, "");
                        fs2.AddlistView(2, "");
                        fs2.AddlistView(3, "");
                        fs2.AddlistView(4, "");
                        break;
                    default:
                        break;
                }

                // GetDeviceID refreshes the bluetooth and modem flags first. groupBox3 then gets
                // the title for DeviceNumber and is shown only when the matching flag is set.
                // Values other than 0, 1 and 2 leave the box as it was.
                GetDeviceID();
                switch (DeviceNumber)
                {
                    case 0:
                        groupBox3.Visible = false;
                        break;
                    case 1:
                        if (IsBlueToothExist == true)
                        {
                            groupBox3.Text = Resources.bluetooth;
                            groupBox3.Visible = true;
                        }
                        else
                        {
                            groupBox3.Text = Resources.bluetooth;
                            groupBox3.Visible = false;
                        }
                        break;
                    case 2:
                        if (IsModem3GExist == true)
                        {
                            groupBox3.Text = Resources.Modem3G;
                            groupBox3.Visible = true;
                        }
                        else
                        {
                            groupBox3.Text = Resources.Modem3G;
                            groupBox3.Visible = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Form1_FormClosing turns this Close into a hide and also stores the current backlight
        /// level in CMOS. Radio-button edits are not applied.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies the three radio pairs into the static states and the trackbar into backlight. It
        /// then writes the backlight in mode 2, bluetooth, touchpad and wireless in that order,
        /// with 100 ms pauses before touchpad and wireless, and stores the level in CMOS.
        /// </summary>
        private void btn_apply_Click(object sender, EventArgs e)
        {
            if (radioButtonEnableBlue.Checked == true)
            {
                BToothState = true;
            }
            else
            {
                BToothState = false;
            }

            if(radioButtonEnableTouch.Checked == true)
            {
                TPadState = true;
            }
            else
            {
                TPadState = false;
            }

            if (radioButtonEnableWire.Checked == true)
            {
                WLanState = true;
            }
            else
            {
                WLanState = false;
            }
            backlight = (byte)trackBarForbacklight.Value;
            SetBackLightForD9(backlight, 2);
            SetBlueTooth_D8D9(BToothState);
            Thread.Sleep(100);
            SetTouchPad_D8D9(TPadState);
            Thread.Sleep(100);
            SetWireLan_D8D9(WLanState);

            byte l_blight;
            l_blight = (byte)(backlight * 25 + 5);

            WriteCmos_D8D9T11(0xf2, l_blight);
        }

        /// <summary>
        /// Same as btn_apply_Click with an extra 100 ms pause after the backlight write. It then
        /// calls Close, which Form1_FormClosing turns into a hide that writes the CMOS byte a
        /// second time.
        /// </summary>
        private void btn_sure_Click(object sender, EventArgs e)
        {
            if (radioButtonEnableBlue.Checked == true)
            {
                BToothState = true;
            }
            else
            {
                BToothState = false;
            }

            if (radioButtonEnableTouch.Checked == true)
            {
                TPadState = true;
            }
            else
            {
                TPadState = false;
            }

            if (radioButtonEnableWire.Checked == true)
            {
                WLanState = true;
            }
            else
            {
                WLanState = false;
            }
            backlight = (byte)trackBarForbacklight.Value;
            SetBackLightForD9(backlight, 2);
            Thread.Sleep(100);
            SetBlueTooth_D8D9(BToothState);
            Thread.Sleep(100);
            SetTouchPad_D8D9(TPadState);
            Thread.Sleep(100);
            SetWireLan_D8D9(WLanState);

            byte l_blight;
            l_blight = (byte)(backlight * 25 + 5);

            WriteCmos_D8D9T11(0xf2, l_blight);
            Close();
        }

        /// <summary>
        /// Same path as the display hotkey: it rescans only while the selection form is hidden,
        /// then advances or shows the choice.
        /// </summary>
        private void btn_displayswitch_Click(object sender, EventArgs e)
        {
            if (fs2.Visible == false)
            {
                CheckDevice();
            }
            timerfordisplaywindow();
        }

        /// <summary>
        /// Winform close
        /// </summary>
        /// <param name="e"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tray icon and context menu created in InitializeComponent, so
            // disposing it releases both.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string name);
        [DllImport("user32.dll")]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
                 CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);
        public const int WH_KEYBOARD_LL = 13;

        /// <summary>
        /// Native library for port, PCI and memory access. Every hardware read and write in this
        /// class goes through these imports, and most callers first check that
        /// Driver_InitializeWinIo succeeds.
        /// </summary>
        [DllImport("DLL_Driver.dll")]
        public static extern bool Driver_InitializeWinIo();
        [DllImport("DLL_Driver.dll")]
        public static extern void Driver_ShutdownWinIo();
        [DllImport("DLL_Driver.dll")]
        public static extern bool Driver_RemoveWinIoDriver();
        [DllImport("DLL_Driver.dll")]
        public static extern bool Driver_SetPortByteVal(uint port, byte data);
        [DllImport("DLL_Driver.dll")]
        public static extern byte Driver_GetPortByteVal(uint port);

        /// <summary>
        /// Parameter order is bus, function, register, then device. For example, (0x0, 0x7, 0x10,
        /// 0x1D) in GetDeviceID means bus 0, function 7, register 0x10, device 0x1D.
        /// </summary>
        [DllImport("DLL_Driver.dll")]
        public static extern bool Driver_SetPCIDevData(int BusNum, int FunNum, byte RegNum, int DevNum, ulong Value);
        [DllImport("DLL_Driver.dll")]
        public static extern ulong Driver_GetPCIDevData(int BusNum, int FunNum, byte RegNum, int DevNum);
        [DllImport("DLL_Driver.dll")]
        public static extern byte Driver_GetMemoryByteVal(ulong address);
        [DllImport("DLL_Driver.dll")]
        public static extern bool Driver_SetMemoryByteVal(ulong address, byte data);

        [DllImport("DLL_Driver.dll")]
        public static extern void Driver_EnumerateHost(uint NumPorts, uint NumOfPort, uint ExNumberOfPort, uint ExNumOfPort, ref uint data);
        
        [DllImport("user32")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint wMsg, uint wParam, Int32 lParam);
        #region Hook Proc
        /// <summary>
        /// 启动hook
        /// </summary>
        public void Hook_Start()
        {
            // Initializes the driver with up to eleven tries and checks that the three-character
            // platform string from GetVersion appears in VersionAtom. It then writes a nine-byte
            // sequence whose sixth byte, 0x01, is the one Hook_Clear replaces with 0x00. Each
            // failed step shows a message and ends the process, and an exception anywhere also
            // calls Hook_Clear before exiting.
            try
            {
                if (InitializeDriver() == true)
                {
                    // A substring test on the comma-separated list, e.g. "ED9" passes and
                    // "noknown" fails.
                    if (VersionAtom.Contains(GetVersion(3)) == true)
                    {
                        // The && chain stops at the first failed write, leaving the later bytes
                        // unwritten before the error exit.
                        if (Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x12) == true &&
                           Driver_SetPortByteVal(0x223, 0xAA) == true &&
                           Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x13) == true &&
                           Driver_SetPortByteVal(0x223, 0x01) == true &&
                           Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x10) == true &&
                           Driver_SetPortByteVal(0x223, 0x26) == true)
                        {
                            // When a hook is already installed, for example when WndProc calls
                            // this again on resume, the port sequence is still written but the
                            // hook install, OS check and state reads are skipped.
                            if (hHook == 0)
                            {
                                KeyBoardHookProcedure = new HookProc(KeyBoardHookProc);
                                // Thread id 0 with this process's main module handle installs the
                                // WH_KEYBOARD_LL hook for all desktop threads. Its callbacks
                                // arrive on this thread, which must keep pumping messages.
                                hHook = SetWindowsHookEx(WH_KEYBOARD_LL
                                    , KeyBoardHookProcedure
                                    , GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);

                                // Only the exact texts "Windows Vista" and "Windows XP" set
                                // IsVista. On Vista, the default multimedia render endpoint is
                                // cached in device for the volume and mute calls.
                                if (GetOperationSystemInformation() == "Windows Vista")
                                {
                                    IsVista = true;
                                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                                    device = enumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                                }
                                else if (GetOperationSystemInformation() == "Windows XP")
                                {
                                    IsVista = false;
                                }
                                aboutToolStripMenuItem.Visible = true;
                                showToolStripMenuItem.Visible = true;
                                // Loads the hardware states into the static fields before the
                                // trackbar and radio buttons are synced to them. A touchpad read
                                // outside 0x00 and 0xFE keeps TPadState's default of true.
                                WireLanState_D8D9(ref WLanState);
                                TouchPadState_D8D9(ref TPadState);
                                BlueToothState_D8D9(ref BToothState);
                                BackLightStateForD9(ref backlight);
                                trackBarForbacklight.Value = backlight;
                                UpdateUI(WLanState, BToothState, TPadState);

                                // A zero handle means SetWindowsHookEx failed. Hook_Clear then
                                // writes the closing port sequence and shuts the driver down, and
                                // the form runs without the hook.
                                if (hHook == 0)
                                {
                                    Hook_Clear();
                                    return;
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else { return; }
                        }
                        else
                        {
                            MessageBox.Show("set port error");
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        MessageBox.Show("this application can not run on this computer!");
                        Environment.Exit(0);
                    }
                }
                else
                {
                    MessageBox.Show("Initialize IO error");
                    Environment.Exit(0);
                }

            }
            catch
            {
                MessageBox.Show("set hook error,restart controlcenter pls");
                Hook_Clear();
                Environment.Exit(0);
            }
        }

        /// <summary>
        ///  stop hook
        /// </summary>
        public void Hook_Clear()
        {
            // Writes Hook_Start's nine-byte sequence with 0x00 instead of 0x01 under index 0x13.
            // The hook is removed and the driver shut down only if all nine writes succeed;
            // otherwise a message is shown and the hook stays. hHook is zeroed before a failed
            // unhook throws, so a later Hook_Start installs a new hook, but Driver_ShutdownWinIo
            // is skipped on that path.
            if (Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x12) == true &&
                           Driver_SetPortByteVal(0x223, 0xAA) == true &&
                           Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x13) == true &&
                           Driver_SetPortByteVal(0x223, 0x00) == true &&
                           Driver_SetPortByteVal(0x221, 0xFF) == true &&
                           Driver_SetPortByteVal(0x222, 0x10) == true &&
                           Driver_SetPortByteVal(0x223, 0x26) == true)
            {
                bool ret = true;
                if (hHook != 0)
                {
                    ret = UnhookWindowsHookEx(hHook);
                    hHook = 0;
                }
                if (!ret)
                {
                    throw new Exception("UnhookWindowsHookEx failed.");
                }
                Driver_ShutdownWinIo();
            }
            else
            {
                MessageBox.Show("hook_clear error");
            }
        }
        #endregion

        #region Others

        #region XP/Vista
        /// <summary>
        /// 是否为真正为Vista 否则为XP
        /// </summary>
        public static bool IsVista = false;
        /// <summary>
        /// The instance of MMDevice being checked
        /// </summary>
        public static MMDevice device;

        /// <summary>
        /// Get XP or Vista's volume
        /// </summary>
        /// <param name="isVista"></param>
        /// <returns></returns>
        private float GetXPorVISTAVolume(bool isVista)
        {
            // Returns the volume as a percentage. The Vista path scales the 0 to 1 endpoint scalar
            // by 100. The XP path divides the raw control value by 655.35, so 65535 maps to 100
            // and 32768 gives about 50. The Vista path needs device to have been set by
            // Hook_Start.
            float ret = -1;
            if (isVista == true)
            {
                ret = device.AudioEndpointVolume.MasterVolumeLevelScalar * 100;
            }
            else
            {
                //XP
                ret = (float)(XPVolumeControl.GetVolume() / 655.35);
            }
            return ret;
        }

        /// <summary>
        /// Raise XP or Vista's volume
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private bool SetXPorVISTAVolumeAdd(bool isVista, float buffer)
        {
            // On Vista, adds 10 points and clamps at 100 before converting back to a 0 to 1
            // scalar, e.g. 95 becomes 1.0, and exceptions from the audio call return false. On XP,
            // the raised percentage is multiplied by 655.35 and passed to SetVolume.
            bool ret;
            if (isVista == true)
            {
                try
                {
                    //VISTA
                    buffer = buffer + 10;

                    if (buffer <= 100)
                    {
                        device.AudioEndpointVolume.MasterVolumeLevelScalar = buffer / 100;
                    }
                    else
                    {
                        buffer = 100;
                        device.AudioEndpointVolume.MasterVolumeLevelScalar = buffer / 100;
                    }
                    ret = true;
                }
                catch
                {
                    ret = false;
                }
            }
            else
            {
                //XP
                try
                {
                    buffer = (float)((buffer + 10) * 655.35);
                    XPVolumeControl.SetVolume((int)buffer);
                    ret = true;
                }
                catch
                {
                    ret = false;
                }

            }
            return ret;
        }

        /// <summary>
        /// Lower XP or Vista's volume
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private bool SetXPorVISTAVolumeSub(bool isVista, float buffer)
        {
            // Mirror of SetXPorVISTAVolumeAdd: on Vista it subtracts 10 and clamps at 0, e.g. 5
            // becomes 0.
            bool ret;
            if (isVista == true)
            {
                try
                {
                    //VISTA
                    buffer = buffer - 10;
                    if (buffer >= 0)
                    {
                        device.AudioEndpointVolume.MasterVolumeLevelScalar = buffer / 100;
                    }
                    else
                    {
                        buffer = 0;
                        device.AudioEndpointVolume.MasterVolumeLevelScalar = buffer / 100;
                    }
                    ret = true;
                }
                catch
                {
                    ret = false;
                }
            }
            else
            {
                //XP
                try
                {
                    buffer = (float)((buffer - 10) * 655.35);
                    XPVolumeControl.SetVolume((int)buffer);
                    ret = true;
                }
                catch
                {
                    ret = false;
                }

            }
            return ret;
        }

        /// <summary>
        /// Get XP or Vista's Volume mute state
        /// </summary>
        private bool GetXPorVISTAMute(bool isVista)
        {
            // Returns true while sound is audible, the opposite of a mute flag. Vista negates
            // Mute, XP maps GetMute 0 to true and 1 to false, and any other XP result gives false.
            if (isVista == true)
            {
                return !device.AudioEndpointVolume.Mute;
            }
            else
            {
                if (XPVolumeControl.GetMute() == 1)
                {
                    return false;
                }
                else if (XPVolumeControl.GetMute() == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set XP or Vista's Volume mute state
        /// </summary>
        private bool SetXPorVISTAMute(bool isVista ,bool bSound)
        {
            // bSound true unmutes and false mutes. On XP the method returns false after muting; on
            // Vista it returns true in both cases.
            if (isVista == true)
            {
                device.AudioEndpointVolume.Mute = !bSound;
                return true;
            }
            else
            {
                if (bSound == true)
                {
                    XPVolumeControl.SetMute(0);
                    return true;
                }
                else
                {
                    XPVolumeControl.SetMute(1);
                    return false;
                }
            }
        }
        #endregion

        #region CMD

        #region Get the device info.
        /// <summary>
        /// Clears both presence flags and reads a base value from bus 0, function 7, register 0x10
        /// of device 0x1D. It then tests bits in memory bytes above that value: offsets 0x80 and
        /// 0x81 on EQA or EL5 platforms, 0x78 and 0x79 otherwise. Either bit marks the 3G modem
        /// present and sets DeviceNumber to 2, and any exception leaves both flags false.
        /// </summary>
        public void GetDeviceID()
        {
            try
            {
                IsModem3GExist = false;
                IsBlueToothExist = false;

                ulong FirstHardware = Driver_GetPCIDevData(0x0, 0x7, 0x10, 0x1D);
                if (GetVersion(3).Contains("EQA") == true || GetVersion(3).Contains("EL5") == true)
                {
                    if ((Driver_GetMemoryByteVal(FirstHardware + 0x80) & 1) == 1 ||
                        (Driver_GetMemoryByteVal(FirstHardware + 0x81) & 0x20) == 0x20)
                    {
                        IsModem3GExist = true;
                        DeviceNumber = 0x02;
                    }
                }
                else
                {
                    if ((Driver_GetMemoryByteVal(FirstHardware + 0x78) & 1) == 1 ||
                        (Driver_GetMemoryByteVal(FirstHardware + 0x79) & 0x20) == 0x20)
                    {
                        IsBlueToothExist = false;
                        IsModem3GExist = true;
                        DeviceNumber = 0x02;
                    }
                }
            }
            catch
            {
                
            }
        }
        #endregion

        /// <summary>
        /// Reads the PCI value with all four arguments 0 and formats it as lowercase hex. Depending
        /// on which of three four-digit substrings it contains, it reads number bytes from one of
        /// three fixed addresses as characters. Any other value or any exception returns "noknown",
        /// and with number 0 the loop never runs and null is returned. Callers pass 3.
        /// </summary>
        public string GetVersion(int number)
        {
            string version = null;
            try
            {
                int FirstVersion, SecondVersion, ThirdVersion;
                string returninfo;
                ulong VersionAddress = Driver_GetPCIDevData(0x0, 0x0, 0x0, 0x0);
                if (VersionAddress.ToString("x").Contains("8086") == true)
                {
                    for (FirstVersion = 0; FirstVersion < number; FirstVersion++)
                    {
                        version += (char)Driver_GetMemoryByteVal(0xFFF84010 + (ulong)FirstVersion);
                    }
                    returninfo = version;
                }
                else if (Driver_GetPCIDevData(0x0, 0x0, 0x0, 0x0).ToString("x").Contains("1106") == true)
                {
                    for (SecondVersion = 0; SecondVersion < number; SecondVersion++)
                    {
                        version += (char)Driver_GetMemoryByteVal(0xFFF04010 + (ulong)SecondVersion);
                    }
                    returninfo = version;
                }
                else if (Driver_GetPCIDevData(0x0, 0x0, 0x0, 0x0).ToString("x").Contains("1002") == true)
                {
                    for (ThirdVersion = 0; ThirdVersion < number; ThirdVersion++)
                    {
                        version += (char)Driver_GetMemoryByteVal(0xFFF00195 + (ulong)ThirdVersion);
                    }
                    returninfo = version;
                }
                else
                {
                    returninfo = "noknown";
                }
                return returninfo;
            }
            catch
            {
                return "noknown";
            }
        }

        #region Moniter


        /// <summary>
        /// Applies choice i only when VideoNumberSwitch is 3 and i is 0, 1 or 2. It writes 0x26
        /// under index 0x10, 0xBB under 0x12 and i under 0x13, waits 1.5 s, then requests 1024x600
        /// at 60 Hz and 32 bits, which ChangeResolution skips if that size is already active. It
        /// returns true whenever the driver initializes, even when no case matched.
        /// </summary>
        private bool DisplayChange_D8D9(int i)
        {
            if (Driver_InitializeWinIo() == true)
            {
                switch (VideoNumberSwitch)
                {
                    case 0x03:
                        switch (i)
                        {
                            case 0:
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x10);
                                Driver_SetPortByteVal(0x223, 0x26);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x12);
                                Driver_SetPortByteVal(0x223, 0xBB);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x13);
                                Driver_SetPortByteVal(0x223, 0x00);
                                Thread.Sleep(1500);
                                ChangeResolution(1024, 600, 60, 32);
                                break;
                            case 1:
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x10);
                                Driver_SetPortByteVal(0x223, 0x26);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x12);
                                Driver_SetPortByteVal(0x223, 0xBB);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x13);
                                Driver_SetPortByteVal(0x223, 0x01);
                                Thread.Sleep(1500);
                                ChangeResolution(1024, 600, 60, 32);
                                break;
                            case 2:
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x10);
                                Driver_SetPortByteVal(0x223, 0x26);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x12);
                                Driver_SetPortByteVal(0x223, 0xBB);
                                Driver_SetPortByteVal(0x221, 0xFF);
                                Driver_SetPortByteVal(0x222, 0x13);
                                Driver_SetPortByteVal(0x223, 0x02);
                                Thread.Sleep(1500);
                                ChangeResolution(1024, 600, 60, 32);
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// The session query and end messages both set WParam to zero, store the backlight in CMOS,
        /// remove the hook, hide the tray icon and exit the process at once. For power broadcasts,
        /// wParam 0 clears the hook, and 7 or 18 run Hook_Start again, which reinstalls the hook
        /// because hHook is then 0.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x16:// WM_ENDSESSION
                    m.WParam = IntPtr.Zero;
                    byte l_blight = (byte)(backlight * 25 + 5);

                    WriteCmos_D8D9T11(0xf2, l_blight);
                    Hook_Clear();
                    D9notifyIcon.Visible = false;
                    Environment.Exit(0);
                    base.WndProc(ref m);
                    break;
                case 0x11:// WM_QUERYENDSESSION
                    m.WParam = IntPtr.Zero;
                    byte l_blight1 = (byte)(backlight * 25 + 5);

                    WriteCmos_D8D9T11(0xf2, l_blight1);
                    Hook_Clear();
                    D9notifyIcon.Visible = false;
                    Environment.Exit(0);
                    base.WndProc(ref m);
                    break;
                case 0x218:// WM_POWERBROADCAST
                    if (m.WParam == (IntPtr)0)
                    {
                        Hook_Clear();
                    }
                    else if (m.WParam == (IntPtr)7)
                    {
                        Hook_Start();
                    }
                    else if (m.WParam == (IntPtr)18)
                    {
                        Hook_Start();
                    }
                    base.WndProc(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #region Attri
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon D9notifyIcon;
        private System.Windows.Forms.ContextMenuStrip D9contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btn_sure;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_apply;
        private System.Windows.Forms.Button btn_displayswitch;
        private System.Windows.Forms.RadioButton radioButtonDisableWire;
        private System.Windows.Forms.RadioButton radioButtonEnableWire;
        private System.Windows.Forms.RadioButton radioButtonDisableTouch;
        private System.Windows.Forms.RadioButton radioButtonEnableTouch;
        private System.Windows.Forms.RadioButton radioButtonDisableBlue;
        private System.Windows.Forms.RadioButton radioButtonEnableBlue;
        private System.Windows.Forms.TrackBar trackBarForbacklight;
        /// <summary>
        /// The bitmap last given to the popup, which SetPerPixelBitmapFilename disposes when the
        /// next one arrives.
        /// </summary>
        private System.Drawing.Bitmap bitmap;
        /// <summary>
        /// 触摸板开关状态
        /// </summary>
        public static bool TPadState = true;
        /// <summary>
        /// 蓝牙开关状态
        /// </summary>
        public static bool BToothState = false;
        /// <summary>
        /// 3G开关状态
        /// </summary>
        public static bool Modem3GState = false;
        /// <summary>
        /// 无线网卡开关状态
        /// </summary>
        public static bool WLanState = true;
        /// <summary>
        /// 背光开关
        /// </summary>
        public static bool Backlightenable = true;
        /// <summary>
        /// 背光亮度
        /// </summary>
        public static byte backlight = 10;
        /// <summary>
        /// 窗口激活时是否隐藏
        /// </summary>
        public static bool bHide = true;
        #endregion
    }
}
