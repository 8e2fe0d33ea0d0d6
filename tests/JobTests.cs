/*
 * Drives the running program end to end through a shared ProgramFixture. Each test presses keys,
 * clicks tray items or sends window messages. It then checks the hardware values the fixture reads
 * back (EC bytes, backlight level, CMOS bytes, mixer values) and the settings window's controls,
 * with form access wrapped in p.Ui. The refusal, tray-exit and session-end tests each start their
 * own host process and watch its error output for progress lines. The xUnit collection makes tests
 * share one fixture and not run in parallel, so tests that change EC bytes, registry keys or the
 * model variable restore them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using T9_ControlCenter;
using Xunit;

namespace T9_ControlCenter.Tests
{
    /// <summary>
    /// One test for each job of shared/JOBS.md, through the program as Program.Main starts it.
    /// </summary>
    [Collection("Program")]
    public class JobTests
    {
        private readonly ProgramFixture p;

        public JobTests(ProgramFixture fixture)
        {
            p = fixture;
        }

        [Fact]
        public void StartReadsTheMachineIntoTheSettingsWindow()
        {
            Assert.Equal("zh-CHS", p.StartCulture);
            Assert.Equal(1, p.StartHotKeyMode);
            Assert.True(p.StartWireless);
            Assert.Equal(5, p.StartTrackBar);
            Assert.Equal("3G", p.StartGroupBox3Text);
            p.Click("showToolStripMenuItem");
            Assert.True(p.Ui(() => p.Find("groupBox3").Visible));
            // Closing the settings window does not remove the hook: the key check afterwards still
            // reports 0x65 released as swallowed.
            p.Ui(() => p.Form.Close());
            Assert.Equal(1u, p.StartDisplayMode);
            Assert.True(p.Key(0x65, 0x80));
        }

        [Fact]
        public void AnUnlistedModelIsRefused()
        {
            StringBuilder errors = new StringBuilder();
            // The OK buttons already on screen are noted first, so the wait below picks only a
            // button that appeared after this host started.
            string buttons = ProgramFixture.Xdotool("search --onlyvisible --name ^OK$");
            using (Process host = ProgramFixture.StartHost(null, errors))
            {
                // On a timeout, the assertion message shows the host's whole error output
                // collected so far.
                Assert.True(ProgramFixture.WaitForLine(errors, "driver: opened", 20000), errors.ToString());
                // The refusal is a message box; its OK button, the new one, ends the program.
                object box = ProgramFixture.WaitFor(() => Array.Find(ProgramFixture.Xdotool("search --onlyvisible --name ^OK$").Split('\n'), w => w.Length > 0 && !buttons.Contains(w)), 10000);
                Assert.NotNull(box);
                ProgramFixture.Xdotool("mousemove --window " + box + " 5 5 click 1");
                Assert.True(ProgramFixture.Exited(host, 10000));
                // Neither line appears, so the refusal ends the program before the hot-key mode is
                // set or the hook is installed.
                Assert.DoesNotContain("hot-key mode", errors.ToString());
                Assert.DoesNotContain("hook installed", errors.ToString());
            }
        }

        [Fact]
        public void TrayShowAndAboutOpenTheirWindows()
        {
            p.Click("showToolStripMenuItem");
            Assert.True(p.Ui(() => p.Form.Visible));
            Assert.Equal(Form1.WLanState, p.Ui(() => p.Radio("radioButtonEnableWire")));
            p.Click("aboutToolStripMenuItem");
            Form3 about = ProgramFixture.Window<Form3>();
            Assert.True(p.Ui(() => about.Visible));
            // SetVersion writes "Version " plus the text, so the label contains the product
            // version.
            Assert.Contains(Application.ProductVersion, p.Ui(() => about.Controls.Find("labelVersion", true)[0].Text));
            // Form3's Close only hides it, so the object can still be read for Visible afterwards.
            p.Ui(() => { about.Close(); p.Form.Close(); });
            Assert.False(p.Ui(() => about.Visible || p.Form.Visible));
        }

        [Fact]
        public void TrayExitSavesTheBacklightAndEnds()
        {
            StringBuilder errors = new StringBuilder();
            using (Process host = ProgramFixture.StartHost("ED9", errors))
            {
                Assert.True(ProgramFixture.WaitForLine(errors, "hook installed", 30000), errors.ToString());
                // After the hook line, one more second passes before the tray icon is clicked.
                Thread.Sleep(1000);
                // The tray icon sits in trayer; its menu opens above it, Exit last.
                ProgramFixture.Xdotool("search --limit 1 --onlyvisible --class trayer mousemove --window %1 13 12 click 3");
                Thread.Sleep(1000);
                // The move is relative to the pointer left at 13,12 in the trayer window: 70 px
                // left and 15 px up lands on the bottom menu item.
                ProgramFixture.Xdotool("mousemove_relative -- -70 -15 click 1");
                Assert.True(ProgramFixture.Exited(host, 10000));
                Assert.Contains("CMOS 0xF2 = 130", errors.ToString());
                Assert.Contains("hot-key mode 0", errors.ToString());
            }
        }

        [Fact]
        public void ApplyWritesTheSettingsAndOkHides()
        {
            p.Click("showToolStripMenuItem");
            p.Ui(() =>
            {
                ((RadioButton)p.Find("radioButtonDisableWire")).Checked = true;
                ((RadioButton)p.Find("radioButtonDisableTouch")).Checked = true;
                ((RadioButton)p.Find("radioButtonEnableBlue")).Checked = true;
                ((TrackBar)p.Find("trackBarForbacklight")).Value = 7;
                ((Button)p.Find("btn_apply")).PerformClick();
            });
            // 0xFF10 is written before each read of 0xFF12, so that read follows the value just
            // written.
            ProgramFixture.SetEc(0xFF10, 0x58);
            Assert.Equal(0x02, ProgramFixture.Ec(0xFF12));
            ProgramFixture.SetEc(0xFF10, 0x35);
            Assert.Equal(0xFE, ProgramFixture.Ec(0xFF12));
            Assert.Equal(7, ProgramFixture.BacklightLevel());
            // Across these tests, CMOS 0xF2 reads 130, 155 and 180 for backlight levels 5, 6 and
            // 7, a step of 25 per level.
            Assert.Equal(180, p.Form.ReadCmos_D8D9T11(0xF2));
            p.Ui(() =>
            {
                ((RadioButton)p.Find("radioButtonEnableWire")).Checked = true;
                ((RadioButton)p.Find("radioButtonEnableTouch")).Checked = true;
                ((TrackBar)p.Find("trackBarForbacklight")).Value = 5;
                ((Button)p.Find("btn_sure")).PerformClick();
            });
            // OK both hides the window and writes the settings, which the EC and backlight checks
            // after it confirm.
            Assert.False(p.Ui(() => p.Form.Visible));
            ProgramFixture.SetEc(0xFF10, 0x58);
            Assert.Equal(0x03, ProgramFixture.Ec(0xFF12));
            Assert.Equal(5, ProgramFixture.BacklightLevel());
        }

        [Fact]
        public void VolumeKeysMuteAndStepAndThePictureHides()
        {
            // The test starts unmuted at volume 32768, so the stepped values below are
            // predictable.
            XPVolumeControl.SetMute(0);
            XPVolumeControl.SetVolume(32768);
            p.Press(0x20, 0x01);
            Assert.Equal(1, XPVolumeControl.GetMute());
            p.Press(0x30, 0x01);
            Assert.Equal(0, XPVolumeControl.GetMute());
            // The window is 39321 ± 3, that is 6553 above the starting 32768 after one up step.
            Assert.InRange(XPVolumeControl.GetVolume(), 39318, 39324);
            p.Press(0x2E, 0x01);
            p.Press(0x2E, 0x01);
            // Two down steps from 39321 give about 26215, which sits inside this window.
            Assert.InRange(XPVolumeControl.GetVolume(), 26208, 26218);
            MyPerPixelAlphaForm picture = ProgramFixture.Window<MyPerPixelAlphaForm>();
            bool hidden = false;
            // The flag shows that VisibleChanged actually fired with the window hidden, not just
            // that Visible reads false.
            picture.VisibleChanged += (s, e) => hidden = !picture.Visible;
            Assert.True(p.Ui(() => picture.Visible));
            // The picture is still shown after 1 s and gone by 2.5 s, so it hides on a timer
            // between those marks.
            Thread.Sleep(1000);
            Assert.True(p.Ui(() => picture.Visible));
            Thread.Sleep(1500);
            Assert.False(p.Ui(() => picture.Visible));
            Assert.True(hidden);
        }

        [Fact]
        public void BacklightKeysStepAndSwitchOff()
        {
            // Level 5 is set first so each step is counted from a known value.
            ProgramFixture.SetBacklightLevel(5);
            p.Press(0x64);
            Assert.Equal(6, ProgramFixture.BacklightLevel());
            Assert.Equal(6, p.Ui(() => ((TrackBar)p.Find("trackBarForbacklight")).Value));
            Assert.Equal(155, p.Form.ReadCmos_D8D9T11(0xF2));
            p.Press(0x59);
            Assert.Equal(5, ProgramFixture.BacklightLevel());
            p.Press(0x66);
            // The first 0x66 press makes this PCI read return 0; the second press brings the
            // backlight back to level 5.
            Assert.Equal(0ul, Form1.Driver_GetPCIDevData(0, 0, 0xF4, 2));
            p.Press(0x66);
            Assert.Equal(5, ProgramFixture.BacklightLevel());
        }

        [Fact]
        public void RadioKeysShowTheControllerState()
        {
            // The EC bytes are set before the key so the state the program reads back is known.
            // Both the static flag and the settings radio are then checked.
            ProgramFixture.SetEc(0xFF12, 0x02);
            ProgramFixture.SetEc(0xFF10, 0x59);
            p.Press(0x65);
            Assert.False(Form1.WLanState);
            Assert.True(p.Ui(() => p.Radio("radioButtonDisableWire")));
            p.Press(0x70);
            Assert.True(Form1.BToothState);
            Assert.True(p.Ui(() => p.Radio("radioButtonEnableBlue")));
            try
            {
                // The model is switched to EQA and CheckDevice rerun on the UI thread before the
                // 0x5F press. The finally block restores ED9 and the EC bytes for the tests that
                // follow.
                Environment.SetEnvironmentVariable("DLL_DRIVER_MODEL", "EQA");
                p.Ui(() => p.Form.CheckDevice());
                ProgramFixture.SetEc(0xF4E9, 0x00);
                p.Press(0x5F);
                Assert.False(Form1.Modem3GState);
                Assert.True(p.Ui(() => p.Radio("radioButtonDisableBlue")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DLL_DRIVER_MODEL", "ED9");
                ProgramFixture.SetEc(0xFF12, 0x01);
                ProgramFixture.SetEc(0xFF10, 0x59);
            }
        }

        [Fact]
        public void TouchpadKeyTogglesTheTouchpad()
        {
            ProgramFixture.SetEc(0xFF10, 0x35);
            // The starting touchpad state is read first, so the check works from either state, and
            // the second press returns it.
            bool before = ProgramFixture.Ec(0xFF12) == 0x00;
            p.Press(0x5A);
            ProgramFixture.SetEc(0xFF10, 0x35);
            // For example, if the first read was 0x00, the read after one press must be 0xFE.
            Assert.Equal(before ? 0xFE : 0x00, ProgramFixture.Ec(0xFF12));
            Assert.Equal(!before, Form1.TPadState);
            Assert.Equal(!before, p.Ui(() => p.Radio("radioButtonEnableTouch")));
            p.Press(0x5A);
        }

        [Fact]
        public void DisplayKeyCyclesTheSwitcherAndAppliesTheSelection()
        {
            // Four monitors are added to the registry, yet the switcher is expected to list three
            // items.
            ProgramFixture.AddMonitors(4);
            try
            {
                // Resetting the shared static makes the first 0x71 press select item 0.
                Form1.PicAndSelenumber = 0;
                p.Press(0x71);
                Form2 switcher = ProgramFixture.Window<Form2>();
                ListView list = (ListView)switcher.Controls[0];
                Assert.True(p.Ui(() => switcher.Visible));
                Assert.Equal(3, p.Ui(() => list.Items.Count));
                Assert.Equal(0, p.Ui(() => list.SelectedIndices[0]));
                p.Press(0x71);
                Assert.Equal(1, p.Ui(() => list.SelectedIndices[0]));
                // The second press selects item 1, and ListViewChoose's EnsureVisible keeps its
                // icon inside the list's client area.
                Assert.True(p.Ui(() => list.ClientRectangle.Contains(list.GetItemRect(1, ItemBoundsPortion.Icon))));
                // "is true" passes only when WaitFor returns the boxed boolean true, so any other
                // result fails.
                Assert.True(ProgramFixture.WaitFor(() => !p.Ui(() => switcher.Visible), 4000) is true);
                // After the switcher hides, the chosen mode shows up in EC 0xFF12 within 4 s.
                Assert.True(ProgramFixture.WaitFor(() => ProgramFixture.Ec(0xFF12) == 0xBB, 4000) is true);
                Assert.Equal(1, ProgramFixture.Ec(0xFF13));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ProgramFixture.Enum, false);
                Thread.Sleep(2000);
            }
        }

        [Fact]
        public void ModemClientKeyStartsTheInstalledClient()
        {
            // InstallClient registers an entry named Mobile Partner and returns the path of a
            // marker file that appears once the client runs.
            string marker = ProgramFixture.InstallClient("Mobile Partner", "t9-client-ran");
            try
            {
                p.Press(0x6D);
                Assert.True(ProgramFixture.WaitFor(() => File.Exists(marker), 5000) is true);
            }
            finally
            {
                // The Uninstall entry is removed even when the wait fails, so later tests see no
                // client.
                Registry.LocalMachine.DeleteSubKeyTree(ProgramFixture.Uninstall + "Mobile Partner", false);
            }
        }

        [Fact]
        public void OtherKeysArePassedOnAndListedKeysSwallowed()
        {
            // Flags are 0x01 for extended and 0x80 for released. An unlisted key passes either
            // way, 0x30 without the extended flag passes, and 0x65 with the extended flag passes.
            Assert.False(p.Key(0x1E, 0x00));
            Assert.False(p.Key(0x1E, 0x80));
            Assert.False(p.Key(0x30, 0x80));
            Assert.False(p.Key(0x65, 0x81));
            Assert.True(p.Key(0x5A, 0x00));
            p.Key(0x5A, 0x80);
            // The extra press returns the touchpad to the state it had before this test.
            p.Press(0x5A);
        }

        [Fact]
        public void PowerBroadcastClearsAndReinstallsTheHook()
        {
            // 0x218 is WM_POWERBROADCAST. After suspend query 0 the hook is gone, so the key
            // passes; after resume 7 or 18 it is back and swallows again.
            p.Message(0x218, 0);
            Assert.False(p.Key(0x65, 0x80));
            p.Message(0x218, 7);
            Assert.True(p.Key(0x65, 0x80));
            p.Message(0x218, 0);
            p.Message(0x218, 18);
            Assert.True(p.Key(0x65, 0x80));
            // A resume also leaves EC 0xFF13 at 1.
            Assert.Equal(1, ProgramFixture.Ec(0xFF13));
        }

        [Fact]
        public void SessionEndSavesTheBacklightAndEnds()
        {
            StringBuilder errors = new StringBuilder();
            using (Process host = ProgramFixture.StartHost("ED9", errors))
            {
                Assert.True(ProgramFixture.WaitForLine(errors, "hook installed", 30000), errors.ToString());
                // The host parses hex, so 11 is WM_QUERYENDSESSION. The flush sends it to the
                // host's reader at once.
                host.StandardInput.WriteLine("msg 11 0");
                host.StandardInput.Flush();
                Assert.True(ProgramFixture.Exited(host, 10000));
                Assert.Contains("CMOS 0xF2 = 130", errors.ToString());
                // The hook is removed and the backlight byte saved before the program exits.
                Assert.Contains("keyboard hook removed", errors.ToString());
            }
        }
    }
}
