/*
 * Checks that Clock sends each message once the beats reach its Time, ordered by Time and then by
 * scheduling, and that messages and a closed device refuse values MIDI cannot carry, reading sent
 * messages back through Lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Midi;
using Xunit;

namespace MML.Tests
{
    public class MidiTests : OutputTest
    {
        [Fact]
        public void ClockSendsEachMessageAtItsBeat()
        {
            OutputDevice device = OutputDevice.InstalledDevices[0];
            Clock clock = new Clock(600);
            ManualResetEvent called = new ManualResetEvent(false);
            Stopwatch stopwatch = new Stopwatch();
            float calledTime = 0;
            long calledAfter = 0;
            clock.Schedule(new CallbackMessage(delegate(float time)
            {
                calledAfter = stopwatch.ElapsedMilliseconds;
                calledTime = time;
                called.Set();
            }, 6));
            // Channel2 puts 1 in the status byte's low bits and velocity 90 is 0x5A, hence "91 40
            // 5A" and "81 40 5A" among the expected lines.
            clock.Schedule(new NoteOnOffMessage(device, Channel.Channel2, (Pitch)64, 90, 4, clock, 1));
            clock.Schedule(new ProgramChangeMessage(device, Channel.Channel1, (Instrument)5, 3));
            // 0x2001 goes out as two 7-bit data bytes, low bits 0x01 first, then 0x2001 >> 7 =
            // 0x40, giving "E0 01 40".
            clock.Schedule(new PitchBendMessage(device, Channel.Channel1, 0x2001, 2));
            clock.Schedule(new ControlChangeMessage(device, Channel.Channel1, (Control)7, 100, 1));
            // Channel10 puts 9 in the status byte, so 0x99, and 38 and 127 are 0x26 and 0x7F.
            clock.Schedule(new PercussionMessage(device, (Percussion)38, 127, 0));

            device.Open();
            stopwatch.Start();
            clock.Start();
            Assert.True(called.WaitOne(10000));
            clock.Stop();
            device.Close();

            Assert.Equal(new[] { "99 26 7F", "B0 07 64", "E0 01 40", "C0 05 00", "91 40 5A", "81 40 5A" }, Lines());
            Assert.Equal(6, calledTime);
            // Six beats at 600 beats a minute.
            Assert.True(calledAfter >= 600);
        }

        [Fact]
        public void ClockSendsInOrderOfTimeThenInTheOrderScheduled()
        {
            // At 6000 beats a minute a beat lasts 10 ms.
            Clock clock = new Clock(6000);
            List<string> sent = new List<string>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Scheduled first with the latest Time, so Schedule must insert the next two ahead of
            // it, and the two at Time 1 keep their scheduling order.
            clock.Schedule(new CallbackMessage(delegate(float time) { sent.Add("last"); done.Set(); }, 2));
            clock.Schedule(new CallbackMessage(delegate(float time) { sent.Add("first"); }, 1));
            clock.Schedule(new CallbackMessage(delegate(float time) { sent.Add("second"); }, 1));

            clock.Start();
            Assert.True(done.WaitOne(10000));
            clock.Stop();

            Assert.Equal(new[] { "first", "second", "last" }, sent);
        }

        [Fact]
        public void OutOfRangeValuesAndAClosedDeviceAreRefused()
        {
            OutputDevice device = OutputDevice.InstalledDevices[0];

            // Channel16 has the value 15, so 16 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NoteOnMessage(device, (Channel)16, (Pitch)60, 100, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new NoteOffMessage(device, Channel.Channel1, (Pitch)128, 100, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new NoteOnMessage(device, Channel.Channel1, (Pitch)60, 128, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new PitchBendMessage(device, Channel.Channel1, 0x4000, 0));
            // This test does not open the device, so sending throws DeviceException.
            Assert.Throws<DeviceException>(() => device.SendNoteOn(Channel.Channel1, (Pitch)60, 100));
        }
    }
}
