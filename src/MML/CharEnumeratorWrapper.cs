using System;

namespace MML
{
    /// <summary>
    /// Remembers whether the last MoveNext found a character, so the parser can test for the end
    /// without moving.
    /// </summary>
    public class CharEnumeratorWrapper
    {
        private readonly CharEnumerator enumerator;
        private bool dataAvailable;

        public CharEnumeratorWrapper(CharEnumerator enumerator)
        {
            this.enumerator = enumerator;
        }

        public bool DataAvailable
        {
            get
            {
                return dataAvailable;
            }
        }

        public char Current
        {
            get
            {
                return enumerator.Current;
            }
        }

        public void MoveNext()
        {
            dataAvailable = enumerator.MoveNext();
        }
    }
}
