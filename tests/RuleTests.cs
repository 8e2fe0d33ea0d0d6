/*
 * Each test drives the one running program that the fixture starts, sending key events through the
 * program's hook or clicking its controls, then checks the backlight, volume, display or client
 * state that results. Tests in the collection share that program and run one at a time, so a
 * test's leftovers are seen by the next. Tests that change the backlight, the Vista flag or the
 * registry put them back in finally blocks.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CoreAudioApi;
using Microsoft.Win32;
using T9_ControlCenter;
using Xunit;

namespace T9_ControlCenter.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: limits, branches and the order of searches.
    /// </summary>
    [Collection("Program")]
    public class RuleTests
    {
        private readonly ProgramFixture p;

        public RuleTests(ProgramFixture fixture)
        {
            p = fixture;
        }

        [Fact]
        public void BacklightStepsStopAtLevelsZeroAndTen()
        {
            try
            {
                // Level 10 is raw PCI value 10*24+6 = 246; the step key must leave it at 10, and
                // the CMOS byte at 0xF2 then reads 255.
                ProgramFixture.SetBacklightLevel(10);
                p.Press(0x64);
                Assert.Equal(10, ProgramFixture.BacklightLevel());
                Assert.Equal(255, p.Form.ReadCmos_D8D9T11(0xF2));
                // Level 0 is raw value 6; the other step key must not go below it, and the CMOS
                // byte reads 5.
                ProgramFixture.SetBacklightLevel(0);
                p.Press(0x59);
                Assert.Equal(0, ProgramFixture.BacklightLevel());
                Assert.Equal(5, p.Form.ReadCmos_D8D9T11(0xF2));
            }
            finally
            {
                // Puts the backlight back at level 5, raw value 126.
                ProgramFixture.SetBacklightLevel(5);
            }
        }

        [Fact]
        public void XpVolumeStopsAtBothEnds()
        {
            // 65535 and 0 are the two ends of the XP volume range, and pressing past either must
            // leave it there.
            XPVolumeControl.SetVolume(65535);
            p.Press(0x30, 0x01);
            Assert.Equal(65535, XPVolumeControl.GetVolume());
            XPVolumeControl.SetVolume(0);
            p.Press(0x2E, 0x01);
            Assert.Equal(0, XPVolumeControl.GetVolume());
        }

        [Fact]
        public void VistaVolumeGoesThroughTheAudioEndpoint()
        {
            MMDevice device = new MMDeviceEnumerator().GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
            device.AudioEndpointVolume.Mute = false;
            // Setting device and IsVista sends volume keys to the audio endpoint; IsVista is
            // cleared afterwards so later tests use the XP path again.
            Form1.device = device;
            Form1.IsVista = true;
            try
            {
                // A step from 0.95 or 0.05 must clamp to exactly 1 or 0.
                device.AudioEndpointVolume.MasterVolumeLevelScalar = 0.95f;
                p.Press(0x30, 0x01);
                Assert.Equal(1f, device.AudioEndpointVolume.MasterVolumeLevelScalar);
                device.AudioEndpointVolume.MasterVolumeLevelScalar = 0.05f;
                p.Press(0x2E, 0x01);
                Assert.Equal(0f, device.AudioEndpointVolume.MasterVolumeLevelScalar);
                p.Press(0x20, 0x01);
                Assert.True(device.AudioEndpointVolume.Mute);
            }
            finally
            {
                Form1.IsVista = false;
            }
        }

        [Fact]
        public void AKeyActsOnReleaseOnly()
        {
            XPVolumeControl.SetVolume(32768);
            // The key-down event (0x01) is swallowed yet changes nothing; only the release (0x81)
            // moves the volume.
            Assert.True(p.Key(0x30, 0x01));
            Assert.Equal(32768, XPVolumeControl.GetVolume());
            Assert.True(p.Key(0x30, 0x81));
            Assert.NotEqual(32768, XPVolumeControl.GetVolume());
        }

        [Fact]
        public void ThreeMonitorsGiveOneDisplayMode()
        {
            RegistryKey monitors = ProgramFixture.AddMonitors(3);
            try
            {
                // A non-monitor device under the same enumerator must not be counted, so three
                // monitors give VideoNumberSwitch 1 and one list entry.
                monitors.CreateSubKey("KEYBOARD\\0").SetValue("DeviceDesc", "Standard Keyboard");
                p.Click("showToolStripMenuItem");
                p.Ui(() => { ((Button)p.Find("btn_displayswitch")).PerformClick(); p.Form.Close(); });
                Form2 switcher = ProgramFixture.Window<Form2>();
                Assert.Equal(1u, Form1.VideoNumberSwitch);
                Assert.Equal(1, p.Ui(() => ((ListView)switcher.Controls[0]).Items.Count));
                // WaitFor returns false on timeout, so "is true" passes only if the switcher hid
                // itself within 4 s.
                Assert.True(ProgramFixture.WaitFor(() => !p.Ui(() => switcher.Visible), 4000) is true);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ProgramFixture.Enum, false);
            }
        }

        [Fact]
        public void ModemClientsAreSearchedInOrderAndNoneStartsNothing()
        {
            string[] clients = { "C+WClient_is1", "G3 eWalk", "Mobile Partner" };
            string[] markers = new string[3];
            try
            {
                // Clients are added from the end of the list backwards; each newly added one is
                // earlier in the search order and must be the only one started.
                for (int i = 2; i >= 0; i--)
                {
                    markers[i] = ProgramFixture.InstallClient(clients[i], "t9-client-" + i);
                    Array.ForEach(markers, m => { if (m != null) File.Delete(m); });
                    p.Press(0x6D);
                    Assert.True(ProgramFixture.WaitFor(() => File.Exists(markers[i]), 5000) is true);
                    // Gives any other client's script time to create its marker before the count
                    // is checked.
                    Thread.Sleep(300);
                    Assert.Equal(1, Array.FindAll(markers, m => m != null && File.Exists(m)).Length);
                }
                foreach (string client in clients)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(ProgramFixture.Uninstall + client, false);
                }
                Array.ForEach(markers, File.Delete);
                // With no client registered, the key must start nothing within a second.
                p.Press(0x6D);
                Thread.Sleep(1000);
                Assert.DoesNotContain(markers, File.Exists);
            }
            finally
            {
                // Passing false means keys already deleted above cause no error.
                foreach (string client in clients)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(ProgramFixture.Uninstall + client, false);
                }
            }
        }
    }
}
