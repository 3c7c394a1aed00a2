using System;
using System.IO;
using Xunit;

// Every test reads what the MIDI stand-in writes to the one Console, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MML.Tests
{
    /// <summary>
    /// Sends standard output, where stubs/Win32API.cs writes each MIDI message, to a buffer for the
    /// length of one test.
    /// </summary>
    public abstract class OutputTest : IDisposable
    {
        private readonly TextWriter standardOutput = Console.Out;
        private readonly StringWriter output = new StringWriter();

        protected OutputTest()
        {
            Console.SetOut(output);
        }

        /// <summary>
        /// The messages sent so far, one "90 3C 64" line each.
        /// </summary>
        protected string[] Lines()
        {
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            Console.SetOut(standardOutput);
        }
    }
}
