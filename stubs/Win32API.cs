// Stand-in for winmm.dll, the Windows MIDI output, which Midi.csproj compiles in place of
// src/Midi/Win32API.cs on machines that are not Windows. It has one output device, accepts open
// and close, and writes each short message to standard output as its three bytes in hex, one
// line each: "90 3C 64" is note-on, middle C, velocity 100.
using System;

namespace Midi
{
	static class Win32API
	{
		public struct MIDIOUTCAPS
		{
			public string szPname;
		}

		public static uint midiOutGetNumDevs()
		{
			return 1;
		}

		public static int midiOutGetDevCaps(UIntPtr uDeviceID, out MIDIOUTCAPS pmoc, uint cbmoc)
		{
			pmoc = new MIDIOUTCAPS();
			pmoc.szPname = "MIDI output stand-in";
			return 0;
		}

		public static int midiOutOpen(out IntPtr phmo, uint uDeviceID, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen)
		{
			phmo = new IntPtr(1);
			return 0;
		}

		public static int midiOutShortMsg(IntPtr hmo, uint dwMsg)
		{
			Console.WriteLine("{0:X2} {1:X2} {2:X2}", dwMsg & 0xFF, (dwMsg >> 8) & 0xFF, (dwMsg >> 16) & 0xFF);
			return 0;
		}

		public static int midiOutClose(IntPtr hmo)
		{
			return 0;
		}
	}
}
