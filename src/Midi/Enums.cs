using System;

namespace Midi
{
	/// <summary>
	/// The value is the channel's number in a status byte's low 4 bits, so Channel1 is 0.
	/// </summary>
	public enum Channel
	{
		Channel1,
		Channel2,
		Channel3,
		Channel4,
		Channel5,
		Channel6,
		Channel7,
		Channel8,
		Channel9,
		Channel10,
		Channel11,
		Channel12,
		Channel13,
		Channel14,
		Channel15,
		Channel16
	}

	/// <summary>
	/// The MIDI note number, 0 to 127. 60 is middle C.
	/// </summary>
	public enum Pitch
	{
	}

	/// <summary>
	/// The note number, 0 to 127, that plays a percussion sound on Channel10.
	/// </summary>
	public enum Percussion
	{
	}

	/// <summary>
	/// A control change's controller number, 0 to 127.
	/// </summary>
	public enum Control
	{
	}

	/// <summary>
	/// A program change's program number, 0 to 127.
	/// </summary>
	public enum Instrument
	{
	}

	/// <summary>
	/// Validate throws ArgumentOutOfRangeException for a value that MIDI cannot carry.
	/// </summary>
	public static class EnumExtensionMethods
	{
		public static void Validate(this Channel channel)
		{
			if ((channel < Channel.Channel1) || (channel > Channel.Channel16))
			{
				throw new ArgumentOutOfRangeException("channel");
			}
		}

		public static void Validate(this Pitch pitch)
		{
			ValidateDataByte((int)pitch, "pitch");
		}

		public static void Validate(this Percussion percussion)
		{
			ValidateDataByte((int)percussion, "percussion");
		}

		public static void Validate(this Control control)
		{
			ValidateDataByte((int)control, "control");
		}

		public static void Validate(this Instrument instrument)
		{
			ValidateDataByte((int)instrument, "instrument");
		}

		/// <summary>
		/// A data byte of a MIDI message holds 7 bits.
		/// </summary>
		internal static void ValidateDataByte(int value, string name)
		{
			if ((value < 0) || (value > 0x7F))
			{
				throw new ArgumentOutOfRangeException(name);
			}
		}
	}
}
