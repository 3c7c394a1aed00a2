/*
 * Defines timed MIDI events that a clock can hold and fire. Each Message carries the time it
 * should run at. SendNow performs it immediately, and MakeTimeShiftedCopy returns the same event
 * moved by a delta, leaving the original unchanged. Most constructors check their arguments, so a
 * bad device, channel, pitch or data value throws when the message is built rather than when it is
 * sent. Every device-bound message casts its device to OutputDevice when sent, so it must be one.
 */
using System;

namespace Midi
{
	public abstract class Message
	{
		private float time;

		protected Message(float time)
		{
			this.time = time;
		}

		public float Time
		{
			get
			{
				return time;
			}
		}

		/// <summary>
		/// Acts at once, whatever Time holds; the caller decides when to call it.
		/// </summary>
		public abstract void SendNow();

		/// <summary>
		/// Returns a new message equal to this one but at Time + delta: a note at 2.0 shifted by
		/// 0.5 lands at 2.5.
		/// </summary>
		public abstract Message MakeTimeShiftedCopy(float delta);
	}

	public abstract class DeviceMessage : Message
	{
		private DeviceBase device;

		protected DeviceMessage(DeviceBase device, float time)
			: base(time)
		{
			// Rejecting null here lets every subclass cast Device in SendNow without its own
			// check.
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			this.device = device;
		}

		public DeviceBase Device
		{
			get
			{
				return device;
			}
		}
	}

	public abstract class ChannelMessage : DeviceMessage
	{
		private Channel channel;

		protected ChannelMessage(DeviceBase device, Channel channel, float time)
			: base(device, time)
		{
			// The channel is validated before it is stored, so a message never holds an unchecked
			// channel.
			channel.Validate();

			this.channel = channel;
		}

		public Channel Channel
		{
			get
			{
				return channel;
			}
		}
	}

	public class PercussionMessage : DeviceMessage
	{
		private Percussion percussion;
		private int velocity;

		public PercussionMessage(DeviceBase device, Percussion percussion, int velocity, float time)
			: base(device, time)
		{
			percussion.Validate();

			// 0x7F is 127, the largest 7-bit MIDI data value.
			if ((velocity < 0) || (velocity > 0x7F))
			{
				throw new ArgumentOutOfRangeException("velocity");
			}

			this.percussion = percussion;
			this.velocity = velocity;
		}

		public Percussion Percussion
		{
			get
			{
				return percussion;
			}
		}

		public int Velocity
		{
			get
			{
				return velocity;
			}
		}

		/// <summary>
		/// General MIDI reserves channel 10 for percussion, so the sound is sent there as a
		/// note-on, with the percussion value used as the pitch number.
		/// </summary>
		public override void SendNow()
		{
			((OutputDevice)(Device)).SendNoteOn(Midi.Channel.Channel10, (Pitch)(Percussion), Velocity);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new PercussionMessage(Device, Percussion, this.Velocity, Time + delta);
		}
	}

	/// <summary>
	/// Base class for the messages that play or release a pitch on a channel.
	/// </summary>
	public abstract class NoteMessage : ChannelMessage
	{
		private Pitch pitch;
		private int velocity;

		protected NoteMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity, float time)
			: base(device, channel, time)
		{
			pitch.Validate();

			if ((velocity < 0) || (velocity > 0x7F))
			{
				throw new ArgumentOutOfRangeException("velocity");
			}

			this.pitch = pitch;
			this.velocity = velocity;
		}

		public Pitch Pitch
		{
			get
			{
				return pitch;
			}
		}

		public int Velocity
		{
			get
			{
				return velocity;
			}
		}
	}

	public class NoteOnMessage : NoteMessage
	{
		public NoteOnMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity, float time)
			: base(device, channel, pitch, velocity, time)
		{
		}

		public override void SendNow()
		{
			((OutputDevice)(Device)).SendNoteOn(Channel, Pitch, Velocity);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new NoteOnMessage(Device, Channel, Pitch, Velocity, Time + delta);
		}
	}

	public class NoteOffMessage : NoteMessage
	{
		public NoteOffMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity, float time)
			: base(device, channel, pitch, velocity, time)
		{
		}

		public override void SendNow()
		{
			((OutputDevice)(Device)).SendNoteOff(Channel, Pitch, Velocity);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new NoteOffMessage(Device, Channel, Pitch, Velocity, Time + delta);
		}
	}

	public class NoteOnOffMessage : NoteMessage
	{
		private Clock clock;
		private float duration;

		public NoteOnOffMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity, float time, Clock clock, float duration)
			: base(device, channel, pitch, velocity, time)
		{
			this.clock = clock;
			this.duration = duration;
		}

		public Clock Clock
		{
			get
			{
				return clock;
			}
		}

		public float Duration
		{
			get
			{
				return duration;
			}
		}

		/// <summary>
		/// Sends the note-on now and schedules its own note-off on the stored clock at Time +
		/// Duration, so one message yields both ends of the note. With Time 2 and Duration 0.5, the
		/// release comes at 2.5.
		/// </summary>
		public override void SendNow()
		{
			((OutputDevice)(Device)).SendNoteOn(Channel, Pitch, Velocity);
			clock.Schedule(new NoteOffMessage(Device,
				Channel,
				Pitch,
				Velocity,
				Time + Duration));
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			// The copy keeps the same clock and duration, so only the start moves and the release
			// follows it.
			return new NoteOnOffMessage(Device, Channel, Pitch, this.Velocity, Time + delta, clock, duration);
		}
	}

	public class ControlChangeMessage : ChannelMessage
	{
		private Control control;
		private int value;

		public ControlChangeMessage(DeviceBase device, Channel channel, Control control, int value, float time)
			: base(device, channel, time)
		{
			control.Validate();

			if ((value < 0) || (value > 0x7F))
			{
				throw new ArgumentOutOfRangeException("control");
			}

			this.control = control;
			this.value = value;
		}

		public Control Control
		{
			get
			{
				return control;
			}
		}

		public int Value
		{
			get
			{
				return value;
			}
		}

		public override void SendNow()
		{
			((OutputDevice)(Device)).SendControlChange(Channel, Control, Value);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new ControlChangeMessage(Device, Channel, Control, Value, Time + delta);
		}
	}

	public class PitchBendMessage : ChannelMessage
	{
		private int value;

		public PitchBendMessage(DeviceBase device, Channel channel, int value, float time)
			: base(device, channel, time)
		{
			// Pitch bend data is 14-bit, from 0 to 0x3FFF (16383).
			if ((value < 0) || (value > 0x3FFF))
			{
				throw new ArgumentOutOfRangeException("value");
			}

			this.value = value;
		}

		public int Value
		{
			get
			{
				return value;
			}
		}

		public override void SendNow()
		{
			((OutputDevice)(Device)).SendPitchBend(Channel, Value);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new PitchBendMessage(Device, Channel, Value, Time + delta);
		}
	}

	public class ProgramChangeMessage : ChannelMessage
	{
		private Instrument instrument;

		public ProgramChangeMessage(DeviceBase device, Channel channel, Instrument instrument, float time)
			: base(device, channel, time)
		{
			instrument.Validate();
			this.instrument = instrument;
		}

		public Instrument Instrument
		{
			get
			{
				return instrument;
			}
		}

		public override void SendNow()
		{
			((OutputDevice)(Device)).SendProgramChange(Channel, Instrument);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new ProgramChangeMessage(Device, Channel, Instrument, Time + delta);
		}
	}

	public class CallbackMessage : Message
	{
		public delegate void CallbackType(float time);

		private CallbackType callback;

		public CallbackMessage(CallbackType callback, float time)
			: base(time)
		{
			this.callback = callback;
		}

		public CallbackType Callback
		{
			get
			{
				return callback;
			}
		}

		public override void SendNow()
		{
			// Passes its own time to the callback, so a shifted copy reports the shifted time.
			callback(Time);
		}

		public override Message MakeTimeShiftedCopy(float delta)
		{
			return new CallbackMessage(callback, Time + delta);
		}
	}
}
