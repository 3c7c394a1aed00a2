/*
 * Collects notes as scheduled MIDI messages on a Clock and plays them on the first installed
 * output device. Each Append schedules a note-on and a note-off at currentTime and moves it
 * forward. BeginNewTrack rewinds to 0 so the next track overlaps the earlier ones, keeping the
 * longest end in maxTime. Play must come after all appends: it opens the device, starts the clock
 * and waits for the total length, converted from beats by the tempo, unless Close cancels the
 * wait.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Midi;

namespace MML
{
    public class Player
    {
        private const float DefaultBeatsPerMinute = 100.0f;
        private const int DefaultOctave = 5;
        private const int DefaultVelocity = 100;
        private const float ZeroTolerance = 1e-6f;
        
        private readonly OutputDevice device;
        private readonly Clock clock;
        private int octave;
        private int velocity;
        /// <summary>
        /// End in beats of the current track, which is where the next note starts.
        /// </summary>
        private float currentTime;
        /// <summary>
        /// Longest end among the tracks closed by BeginNewTrack.
        /// </summary>
        private float maxTime;
        /// <summary>
        /// Created once per Player, so after Close any later Play on the same instance ends at
        /// once.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public Player()
        {
            if (OutputDevice.InstalledDevices.Count == 0)
            {
                throw new ApplicationException("Can't find MIDI output device.");
            }

            device = OutputDevice.InstalledDevices[0];
            clock = new Clock(DefaultBeatsPerMinute);
            octave = DefaultOctave;
            velocity = DefaultVelocity;
            cancellationTokenSource = new CancellationTokenSource();
        }

        public float BPM
        {
            get
            {
                return clock.BeatsPerMinute;
            }

            set
            {
                clock.BeatsPerMinute = value;
            }
        }

        public int Velocity
        {
            get
            {
                return velocity;
            }

            set
            {
                // Clamped to the MIDI data range, so V200 plays at 127.
                velocity = Math.Min(Math.Max(value, 0), 127);
            }
        }

        public int Octave
        {
            get
            {
                return octave;
            }

            set
            {
                // O12 is stored as 10.
                octave = Math.Min(Math.Max(value, 0), 10);
            }
        }

        public void BeginNewTrack()
        {
            maxTime = Math.Max(maxTime, currentTime);
            currentTime = 0;
        }

        public void Append(int note, float time)
        {
            Pitch pitch = GetPitch(note);
            clock.Schedule(new NoteOnMessage(device, Channel.Channel1, pitch, velocity, currentTime));
            // Ends just before currentTime + time, so a following note of the same pitch that
            // starts there is released before it is struck again.
            clock.Schedule(new NoteOffMessage(device, Channel.Channel1, pitch, velocity, (currentTime + time) - ZeroTolerance));
            currentTime += time;
        }

        public void AppendRest(float time)
        {
            currentTime += time;
        }

        public async Task Play()
        {
            // Beats divided by BPM gives minutes. 8 beats at 100 BPM is 0.08 minutes, or 4.8
            // seconds. Worked out before the device opens, as a zero tempo or length makes it
            // throw.
            TimeSpan length = TimeSpan.FromMinutes(Math.Max(currentTime, maxTime) / BPM);
            device.Open();
            clock.Start();
            try
            {
                // Close() cancels the wait, and the exception is swallowed so the clock still
                // stops and the device still closes.
                await Task.Delay(length, cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }

            clock.Stop();
            device.Close();
        }

        public void Close()
        {
            this.cancellationTokenSource.Cancel();
        }

        public Pitch GetPitch(int note)
        {
            // Twelve semitones per octave: at the default octave 5, C (0) gives 60 and A (9) gives
            // 69.
            return (Pitch)(octave * 12 + note);
        }
    }
}
