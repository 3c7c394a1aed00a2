/*
 * Wraps the system MIDI output calls in Win32API. The list of installed devices is built once,
 * when the type is first used, with each device's index as its id. Open gets a handle for that id,
 * the Send methods check their arguments and pack them into one short message, and Close gives the
 * handle back. Any call that returns nonzero raises DeviceException naming the call and its code.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Midi
{
	/// <summary>
	/// One of the system's MIDI outputs. It must be opened before anything is sent to it.
	/// </summary>
	public class OutputDevice : DeviceBase
	{
		/// <summary>
		/// Read once, when OutputDevice is first used, so a device plugged in later is not listed.
		/// </summary>
		private static readonly ReadOnlyCollection<OutputDevice> installedDevices = ReadInstalledDevices();

		private uint deviceId;
		private IntPtr handle;
		private bool isOpen;

		private OutputDevice(uint deviceId, string name)
			: base(name)
		{
			this.deviceId = deviceId;
		}

		public static ReadOnlyCollection<OutputDevice> InstalledDevices
		{
			get
			{
				return installedDevices;
			}
		}

		public void Open()
		{
			if (isOpen)
			{
				throw new DeviceException(String.Format("{0} is already open.", Name));
			}

			// isOpen is set only after the call succeeds, so a failed open leaves the device
			// closed and Open can be tried again.
			CheckResult("midiOutOpen", Win32API.midiOutOpen(out handle, deviceId, IntPtr.Zero, IntPtr.Zero, 0));
			isOpen = true;
		}

		public void Close()
		{
			CheckOpen();
			// If midiOutClose fails, isOpen stays true, so the device still counts as open.
			CheckResult("midiOutClose", Win32API.midiOutClose(handle));
			isOpen = false;
		}

		public void SendNoteOn(Channel channel, Pitch pitch, int velocity)
		{
			pitch.Validate();
			EnumExtensionMethods.ValidateDataByte(velocity, "velocity");
			SendShortMessage(0x90, channel, (int)pitch, velocity);
		}

		public void SendNoteOff(Channel channel, Pitch pitch, int velocity)
		{
			pitch.Validate();
			EnumExtensionMethods.ValidateDataByte(velocity, "velocity");
			SendShortMessage(0x80, channel, (int)pitch, velocity);
		}

		public void SendControlChange(Channel channel, Control control, int value)
		{
			control.Validate();
			EnumExtensionMethods.ValidateDataByte(value, "value");
			SendShortMessage(0xB0, channel, (int)control, value);
		}

		public void SendPitchBend(Channel channel, int value)
		{
			if ((value < 0) || (value > 0x3FFF))
			{
				throw new ArgumentOutOfRangeException("value");
			}

			// The 14-bit value goes as its low 7 bits, then its high 7 bits.
			SendShortMessage(0xE0, channel, value & 0x7F, value >> 7);
		}

		public void SendProgramChange(Channel channel, Instrument instrument)
		{
			instrument.Validate();
			// A program change carries one data byte, so 0 fills the second.
			SendShortMessage(0xC0, channel, (int)instrument, 0);
		}

		/// <summary>
		/// midiOutShortMsg takes the status byte in the lowest byte, then the two data bytes.
		/// </summary>
		private void SendShortMessage(int status, Channel channel, int data1, int data2)
		{
			// The channel is checked before the open state, so a bad channel raises
			// ArgumentOutOfRangeException even on a closed device.
			channel.Validate();
			CheckOpen();
			// For example, status 0x90 on Channel1 (0), pitch 0x3C and velocity 0x64 pack to
			// 0x00643C90, which the tests read as "90 3C 64".
			uint message = (uint)((status | (int)channel) | (data1 << 8) | (data2 << 16));
			CheckResult("midiOutShortMsg", Win32API.midiOutShortMsg(handle, message));
		}

		private void CheckOpen()
		{
			if (!isOpen)
			{
				throw new DeviceException(String.Format("{0} is not open.", Name));
			}
		}

		private static void CheckResult(string function, int result)
		{
			if (result != 0)
			{
				throw new DeviceException(String.Format("{0} failed with error {1}.", function, result));
			}
		}

		private static ReadOnlyCollection<OutputDevice> ReadInstalledDevices()
		{
			uint count = Win32API.midiOutGetNumDevs();
			// With no devices, count is 0 and the collection is empty.
			OutputDevice[] devices = new OutputDevice[count];
			for (uint i = 0; i < count; i++)
			{
				Win32API.MIDIOUTCAPS caps;
				// A failure here happens inside the static initializer, so the first use of
				// OutputDevice reports it wrapped in a TypeInitializationException.
				CheckResult("midiOutGetDevCaps", Win32API.midiOutGetDevCaps((UIntPtr)i, out caps, (uint)Marshal.SizeOf(typeof(Win32API.MIDIOUTCAPS))));
				devices[i] = new OutputDevice(i, caps.szPname);
			}

			return new ReadOnlyCollection<OutputDevice>(devices);
		}
	}
}
