/*
 * Declares the winmm.dll MIDI output calls and the MIDIOUTCAPS structure through P/Invoke, so
 * OutputDevice can count devices, read a device's name, open a handle, send short messages to it
 * and close it.
 */
using System;
using System.Runtime.InteropServices;

namespace Midi
{
	/// <summary>
	/// The calls into winmm.dll that OutputDevice makes. Each returns an MMRESULT, 0 on success.
	/// </summary>
	static class Win32API
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct MIDIOUTCAPS
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			/// <summary>
			/// ByValTStr with SizeConst 32 marshals the name as a fixed 32-character inline buffer,
			/// ANSI or Unicode as CharSet.Auto picks.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public ushort wTechnology;
			public ushort wVoices;
			public ushort wNotes;
			public ushort wChannelMask;
			public uint dwSupport;
		}

		[DllImport("winmm.dll")]
		public static extern uint midiOutGetNumDevs();

		[DllImport("winmm.dll", CharSet = CharSet.Auto)]
		public static extern int midiOutGetDevCaps(UIntPtr uDeviceID, out MIDIOUTCAPS pmoc, uint cbmoc);

		[DllImport("winmm.dll")]
		public static extern int midiOutOpen(out IntPtr phmo, uint uDeviceID, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);

		[DllImport("winmm.dll")]
		public static extern int midiOutShortMsg(IntPtr hmo, uint dwMsg);

		[DllImport("winmm.dll")]
		public static extern int midiOutClose(IntPtr hmo);
	}
}
