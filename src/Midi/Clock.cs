using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Midi
{
	/// <summary>
	/// Sends each scheduled message on a background thread once the beats since Start reach its
	/// Time. Schedule may be called from any thread, the clock's own included, so a message being
	/// sent can schedule another.
	/// </summary>
	public class Clock
	{
		private readonly object syncRoot = new object();
		/// <summary>
		/// Kept in order of Time. A new message goes after those of equal Time, so they are sent in
		/// the order they were scheduled.
		/// </summary>
		private readonly List<Message> messages = new List<Message>();
		private readonly Stopwatch stopwatch = new Stopwatch();
		private float beatsPerMinute;
		private Thread thread;
		private bool running;

		public Clock(float beatsPerMinute)
		{
			this.beatsPerMinute = beatsPerMinute;
		}

		public float BeatsPerMinute
		{
			get
			{
				return beatsPerMinute;
			}

			set
			{
				beatsPerMinute = value;
			}
		}

		public void Schedule(Message message)
		{
			lock (syncRoot)
			{
				int index = messages.Count;
				while ((index > 0) && (messages[index - 1].Time > message.Time))
				{
					index--;
				}

				messages.Insert(index, message);
				// Wakes the clock's thread, which may be waiting for a later message.
				Monitor.Pulse(syncRoot);
			}
		}

		public void Start()
		{
			running = true;
			stopwatch.Restart();
			// A background thread does not keep the program alive once the window closes.
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Returns once the clock's thread has ended, so nothing is sent after it.
		/// </summary>
		public void Stop()
		{
			lock (syncRoot)
			{
				running = false;
				Monitor.Pulse(syncRoot);
			}

			thread.Join();
		}

		private void Run()
		{
			while (true)
			{
				Message message = null;
				lock (syncRoot)
				{
					while (message == null)
					{
						if (!running)
						{
							return;
						}

						if (messages.Count == 0)
						{
							Monitor.Wait(syncRoot);
						}
						else
						{
							double beatsLeft = messages[0].Time - (stopwatch.Elapsed.TotalMinutes * beatsPerMinute);
							if (beatsLeft <= 0)
							{
								message = messages[0];
								messages.RemoveAt(0);
							}
							else
							{
								// At least a millisecond, and at most Int32.MaxValue for an endless length.
								double milliseconds = Math.Ceiling(beatsLeft / beatsPerMinute * 60000);
								Monitor.Wait(syncRoot, (int)Math.Min(milliseconds, Int32.MaxValue));
							}
						}
					}
				}

				// Sent outside the lock, so Schedule from other threads does not wait for the device.
				message.SendNow();
			}
		}
	}
}
