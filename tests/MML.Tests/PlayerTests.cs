using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MML.Tests
{
    public class PlayerTests : OutputTest
    {
        /// <summary>
        /// Does what the Play button does.
        /// </summary>
        private string[] Play(string mml)
        {
            Player player = new Player();
            new Parser(player).Parse(mml);
            player.Play().Wait();
            return Lines();
        }

        [Fact]
        public void PlaySendsEachNoteOnThenItsNoteOffAndReturnsAfterTheLast()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string[] lines = Play("t600 cdefgab>c r");

            string[] expected = new[] { "3C", "3E", "40", "41", "43", "45", "47", "48" }
                .SelectMany(pitch => new[] { "90 " + pitch + " 64", "80 " + pitch + " 64" }).ToArray();
            Assert.Equal(expected, lines);
            // Nine beats at 600 beats a minute, less the few milliseconds by which the system's
            // timer may end Play's wait early against the Stopwatch.
            Assert.True(stopwatch.ElapsedMilliseconds >= 890);
        }

        [Fact]
        public async Task CloseEndsPlayEarlyAndNothingIsSentAfter()
        {
            Player player = new Player();
            new Parser(player).Parse("t600 l4" + new string('c', 100));
            Task play = player.Play();
            await Task.Delay(200);

            player.Close();

            // The whole text would take ten seconds.
            Assert.Same(play, await Task.WhenAny(play, Task.Delay(5000)));
            int sent = Lines().Length;
            Assert.True(sent > 0);
            await Task.Delay(300);
            Assert.Equal(sent, Lines().Length);
        }

        [Fact]
        public void PlayWithNoEndInTimeFailsAndLeavesTheDeviceForTheNextPlay()
        {
            // At tempo 0 the wait can't be given in minutes.
            Assert.Throws<AggregateException>(() => Play("t0 c"));

            // The rest lets the note-off come before Play's wait ends.
            Assert.Equal(new[] { "90 3C 64", "80 3C 64" }, Play("t1200 c r"));
        }

        [Theory]
        [InlineData("c+d#e-", "90 3D 64, 90 3F 64, 90 3F 64")]
        [InlineData("o4c>c<<c", "90 30 64, 90 3C 64, 90 24 64")]
        [InlineData("o0<c o99c>c", "90 00 64, 90 78 64, 90 78 64")]
        [InlineData("v200c v50d", "90 3C 7F, 90 3E 32")]
        [InlineData("c!D?e x", "90 3C 64, 90 3E 64, 90 40 64")]
        [InlineData("", "")]
        public void ParserPlaysThePitchesAndVelocitiesWritten(string mml, string noteOns)
        {
            string[] lines = Play("t1200 " + mml);

            Assert.Equal(noteOns, String.Join(", ", lines.Where(line => line.StartsWith("90"))));
        }

        /// <summary>
        /// A first track of sixteenth notes on D measures the length of the note on C in the second:
        /// the D note-ons sent before C's note-off count its sixteenths.
        /// </summary>
        [Theory]
        [InlineData("c", 4)]
        [InlineData("l8c", 2)]
        [InlineData("c2", 8)]
        [InlineData("c4.", 6)]
        [InlineData("c4..", 9)]
        [InlineData("c4&c8", 6)]
        [InlineData("c&c", 8)]
        [InlineData("r8c8", 4)]
        public void ParserGivesEachNoteItsLength(string mml, int sixteenths)
        {
            string[] lines = Play("t1200 l16 dddddddddddddddd, l4 " + mml);

            int noteOff = Array.IndexOf(lines, "80 3C 64");
            Assert.Equal(sixteenths, lines.Take(noteOff).Count(line => line == "90 3E 64"));
        }

        [Fact]
        public void TracksPlayAlongsideAndPlayWaitsForTheLongest()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string[] lines = Play("t1200 c1 r, d2");

            Assert.Equal(new[] { "90 3C 64", "90 3E 64", "80 3E 64", "80 3C 64" }, lines);
            // The first track's five beats at 1200 beats a minute, less the timer's few
            // milliseconds as above.
            Assert.True(stopwatch.ElapsedMilliseconds >= 240);
        }
    }
}
