/*
 * Reads and writes the master volume and mute of the speakers destination line. All four public
 * methods go through ControlValue. It opens mixer 0, finds the speakers line by component type and
 * asks for one control of the requested type on it. It then gets or sets a single 32-bit value
 * through unmanaged buffers that are freed in a finally block. No handle or buffer outlives a
 * call, so the methods share no state and can be called in any order.
 */
using System;
using System.Runtime.InteropServices;

namespace T9_ControlCenter
{
    /// <summary>
    /// XP 主音量: the volume and mute controls of the speakers destination line, through the
    /// winmm mixer API. Each call opens the first mixer and closes it again.
    /// </summary>
    public static class XPVolumeControl
    {
        #region winmm
        /// <summary>
        /// The winmm functions take these as raw numbers, so each constant must equal the mixer API
        /// value. Every call's return is compared with MMSYSERR_NOERROR.
        /// </summary>
        private const int MMSYSERR_NOERROR = 0;
        private const uint MIXERLINE_COMPONENTTYPE_DST_SPEAKERS = 4;
        private const uint MIXERCONTROL_CONTROLTYPE_VOLUME = 0x50030001;
        private const uint MIXERCONTROL_CONTROLTYPE_MUTE = 0x20010002;
        private const uint MIXER_GETLINEINFOF_COMPONENTTYPE = 3;
        private const uint MIXER_GETLINECONTROLSF_ONEBYTYPE = 2;
        private const uint MIXER_GETCONTROLDETAILSF_VALUE = 0;
        private const uint MIXER_SETCONTROLDETAILSF_VALUE = 0;

        /// <summary>
        /// The field order and sizes must match the native MIXERLINE. CharSet.Ansi makes the fixed
        /// strings 8-bit char arrays, matching the ANSI entry points that the Ansi imports bind to.
        /// dwUser is pointer-sized, so it is an IntPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERLINE
        {
            public uint cbStruct;
            public uint dwDestination;
            public uint dwSource;
            public uint dwLineID;
            public uint fdwLine;
            public IntPtr dwUser;
            public uint dwComponentType;
            public uint cChannels;
            public uint cConnections;
            public uint cControls;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            public uint dwType;
            public uint dwDeviceID;
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
        }

        /// <summary>
        /// pamxctrl points to a buffer of cControls MIXERCONTROL records, each cbmxctrl bytes long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIXERLINECONTROLS
        {
            public uint cbStruct;
            public uint dwLineID;
            public uint dwControlType;
            public uint cControls;
            public uint cbmxctrl;
            public IntPtr pamxctrl;
        }

        /// <summary>
        /// lMinimum and lMaximum are the first two words of the native six-word Bounds union. The
        /// 10 reserved ints cover its other four words plus the six-word Metrics union, which keeps
        /// the struct size equal to the native one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MIXERCONTROL
        {
            public uint cbStruct;
            public uint dwControlID;
            public uint dwControlType;
            public uint fdwControl;
            public uint cMultipleItems;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            public int lMinimum;
            public int lMaximum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public int[] dwReserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MIXERCONTROLDETAILS
        {
            public uint cbStruct;
            public uint dwControlID;
            public uint cChannels;
            public IntPtr hwndOwner;
            public uint cbDetails;
            public IntPtr paDetails;
        }

        /// <summary>
        /// Device id 0 with no callback and no flags opens the first mixer.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerOpen(out IntPtr phmx, uint uMxId, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
        [DllImport("winmm.dll")]
        private static extern int mixerClose(IntPtr hmx);
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, uint fdwInfo);
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineControls(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, uint fdwControls);
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerGetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, uint fdwDetails);
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        private static extern int mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, uint fdwDetails);
        #endregion

        /// <summary>
        /// 主音量, 0..65535; -1 when the mixer has no such control.
        /// </summary>
        public static int GetVolume()
        {
            return ControlValue(MIXERCONTROL_CONTROLTYPE_VOLUME, 0, false);
        }

        /// <summary>
        /// Sets the volume, clamped to the control's range.
        /// </summary>
        public static void SetVolume(int volume)
        {
            // The clamped value that ControlValue returns is dropped. On a control ranged
            // 0..65535, SetVolume(70000) writes 65535.
            ControlValue(MIXERCONTROL_CONTROLTYPE_VOLUME, volume, true);
        }

        /// <summary>
        /// 1 when muted, 0 when audible; -1 when the mixer has no such control.
        /// </summary>
        public static int GetMute()
        {
            return ControlValue(MIXERCONTROL_CONTROLTYPE_MUTE, 0, false);
        }

        /// <summary>
        /// Only volume is clamped in ControlValue, so the mute value is written unchanged.
        /// </summary>
        public static void SetMute(int mute)
        {
            ControlValue(MIXERCONTROL_CONTROLTYPE_MUTE, mute, true);
        }

        /// <summary>
        /// Reads the control of the speakers line, or writes value to it, and returns the value
        /// read or written; -1 when a mixer call fails.
        /// </summary>
        private static int ControlValue(uint controlType, int value, bool write)
        {
            IntPtr hmx;
            // result stays -1 through every failing step; only a successful get or set overwrites
            // it.
            int result = -1;
            // Nothing has been allocated yet, so returning on a failed open leaves nothing to free
            // or close.
            if (mixerOpen(out hmx, 0, IntPtr.Zero, IntPtr.Zero, 0) != MMSYSERR_NOERROR)
            {
                return result;
            }
            MIXERLINE line = new MIXERLINE();
            // winmm checks cbStruct against the size it expects, so each struct's size is set
            // before it is passed in.
            line.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERLINE));
            // With MIXER_GETLINEINFOF_COMPONENTTYPE, mixerGetLineInfo looks the line up by
            // dwComponentType and fills in dwLineID.
            line.dwComponentType = MIXERLINE_COMPONENTTYPE_DST_SPEAKERS;
            MIXERLINECONTROLS controls = new MIXERLINECONTROLS();
            controls.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERLINECONTROLS));
            controls.dwControlType = controlType;
            // MIXER_GETLINECONTROLSF_ONEBYTYPE returns one control, so the buffer holds exactly
            // one MIXERCONTROL.
            controls.cControls = 1;
            controls.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));
            controls.pamxctrl = Marshal.AllocHGlobal((int)controls.cbmxctrl);
            MIXERCONTROLDETAILS details = new MIXERCONTROLDETAILS();
            details.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS));
            // One channel makes the single value apply to the whole line. The 4-byte detail is one
            // 32-bit unsigned or boolean value, covering both volume and mute.
            details.cChannels = 1;
            details.cbDetails = 4;
            details.paDetails = Marshal.AllocHGlobal(4);
            // Every return after a successful open passes through the finally block, so both
            // buffers are freed and the mixer is closed even on the early failures.
            try
            {
                if (mixerGetLineInfo(hmx, ref line, MIXER_GETLINEINFOF_COMPONENTTYPE) != MMSYSERR_NOERROR)
                {
                    return result;
                }
                // The line id found for the speakers links the control query to that line.
                controls.dwLineID = line.dwLineID;
                if (mixerGetLineControls(hmx, ref controls, MIXER_GETLINECONTROLSF_ONEBYTYPE) != MMSYSERR_NOERROR)
                {
                    return result;
                }
                // The native record is copied into a managed struct to read the control id and its
                // range.
                MIXERCONTROL control = (MIXERCONTROL)Marshal.PtrToStructure(controls.pamxctrl, typeof(MIXERCONTROL));
                details.dwControlID = control.dwControlID;
                if (write)
                {
                    if (controlType == MIXERCONTROL_CONTROLTYPE_VOLUME)
                    {
                        // Example on a 0..65535 control: -5 becomes 0, 70000 becomes 65535 and
                        // 32768 stays unchanged.
                        value = Math.Max(control.lMinimum, Math.Min(control.lMaximum, value));
                    }
                    Marshal.WriteInt32(details.paDetails, value);
                    if (mixerSetControlDetails(hmx, ref details, MIXER_SETCONTROLDETAILSF_VALUE) == MMSYSERR_NOERROR)
                    {
                        // The value reported back is the one actually written, after any clamping.
                        result = value;
                    }
                }
                else if (mixerGetControlDetails(hmx, ref details, MIXER_GETCONTROLDETAILSF_VALUE) == MMSYSERR_NOERROR)
                {
                    // For mute this reads 0 or 1; for volume it reads a level within the control's
                    // range.
                    result = Marshal.ReadInt32(details.paDetails);
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(controls.pamxctrl);
                Marshal.FreeHGlobal(details.paDetails);
                mixerClose(hmx);
            }
        }
    }
}
