/*
 * Turns an MML string into calls on a Player. The text is uppercased and stripped to the accepted
 * characters, then read one command letter at a time. Setting commands (T, V, O, <, >) and the
 * track separator act on the Player at once. A note or rest letter sets a pending pitch, and
 * GetNoteModifier reads the accidentals, dots, ties and length that follow it. After every command
 * SubmitNote sends whatever is pending and clears it, so note and time carry state only between
 * those two calls. Lengths are in beats, with a quarter note as one beat.
 */
using System;
using System.Linq;

namespace MML
{
    public class Parser
    {
        /// <summary>
        /// Characters outside this set are dropped by Preprocess after uppercasing, before any
        /// parsing.
        /// </summary>
        private const string ValidCharacters = "CDEFGABR1234567890TVOL<>,.+-#&";
        private readonly Player player;
        /// <summary>
        /// Semitone above C of the pending note; -1 means nothing is pending and -2 means a rest.
        /// </summary>
        private int note = -1;
        /// <summary>
        /// Length in beats of the pending note, set by GetNoteModifier before any note is
        /// submitted.
        /// </summary>
        private float time = Single.NaN;
        /// <summary>
        /// Length used when a note has no digits; 1.0 is a quarter note, the same as L4 gives with
        /// 4 / 4.
        /// </summary>
        private float defaultTime = 1.0f;

        public Parser(Player player)
        {
            this.player = player;
        }

        public void Parse(string mml)
        {
            string processed = Preprocess(mml);
            var enumerator = new CharEnumeratorWrapper(processed.GetEnumerator());
            // Positioned on the first character before the loop, since each pass reads Current
            // before advancing.
            enumerator.MoveNext();

            while (enumerator.DataAvailable)
            {
                char command = enumerator.Current;
                // Moved past the command letter so GetNumber and GetNoteModifier start on its
                // arguments.
                enumerator.MoveNext();

                switch (command)
                {
                    case 'T':
                        player.BPM = GetNumber(enumerator);
                        break;
                    case 'V':
                        player.Velocity = GetNumber(enumerator);
                        break;
                    case 'O':
                        player.Octave = GetNumber(enumerator);
                        break;
                    case 'L':
                        int defaultReciprocal = GetNumber(enumerator);
                        // L8 gives 4 / 8 = 0.5 beats for every later note that has no length of
                        // its own.
                        defaultTime = (4.0f / defaultReciprocal);
                        break;
                    case 'C':
                        note = 0;
                        GetNoteModifier(enumerator);
                        break;
                    case 'D':
                        note = 2;
                        GetNoteModifier(enumerator);
                        break;
                    case 'E':
                        note = 4;
                        GetNoteModifier(enumerator);
                        break;
                    case 'F':
                        note = 5;
                        GetNoteModifier(enumerator);
                        break;
                    case 'G':
                        note = 7;
                        GetNoteModifier(enumerator);
                        break;
                    case 'A':
                        note = 9;
                        GetNoteModifier(enumerator);
                        break;
                    case 'B':
                        note = 11;
                        GetNoteModifier(enumerator);
                        break;
                    case 'R':
                        // -2 marks a rest, so SubmitNote calls AppendRest instead of Append; the
                        // modifiers still set its length.
                        note = -2;
                        GetNoteModifier(enumerator);
                        break;
                    case '<': // Lower octave.
                        player.Octave--;
                        break;
                    case '>': // Raise octave.
                        player.Octave++;
                        break;
                    case ',': // New track.
                        player.BeginNewTrack();
                        break;
                    case 'H':
                    case 'I':
                    case 'J':
                    case 'K':
                    case 'M':
                    case 'N':
                    case 'P':
                    case 'Q':
                    case 'S':
                    case 'U':
                    case '@':
                    case '=':
                    case '?':
                        break;
                }

                // Runs after every command; for T, V, O, L, <, > and ',' note is still -1, so
                // nothing is appended.
                SubmitNote();
            }
        }

        /// <summary>
        /// Reads consecutive digits as a decimal number and leaves the enumerator on the first
        /// non-digit. With no digits it returns 0, so a bare T sets the tempo to 0.
        /// </summary>
        private int GetNumber(CharEnumeratorWrapper enumerator)
        {
            int result = 0;
            while (enumerator.DataAvailable && Char.IsDigit(enumerator.Current))
            {
                result *= 10;
                result += Int32.Parse(enumerator.Current.ToString());
                enumerator.MoveNext();
            }

            return result;
        }

        /// <summary>
        /// Reads what follows a note or rest letter into note and time. Every character Preprocess
        /// keeps is handled by one branch, so each pass either advances or returns. With the
        /// default length of 1 beat, "C8." gives 4 / 8 = 0.5 and then 0.75, and "E-" lowers E from
        /// 4 to 3.
        /// </summary>
        private void GetNoteModifier(CharEnumeratorWrapper enumerator)
        {
            // Each note starts from the default length, so a previous note's length never carries
            // over.
            time = defaultTime;
            bool doUseTieModifier = false;
            while (enumerator.DataAvailable)
            {
                char current = enumerator.Current;
                if (current == '+')
                {
                    // '+' and '#' both raise the note by a semitone, and they can repeat: "C++"
                    // gives 2.
                    note++;
                    enumerator.MoveNext();
                }
                else if (current == '#')
                {
                    note++;
                    enumerator.MoveNext();
                }
                else if (current == '-')
                {
                    note--;
                    enumerator.MoveNext();
                }
                else if (current == '.')
                {
                    // A dot adds half the current length; digits read afterwards replace time, so
                    // only dots after the length count.
                    time *= 1.5f;
                    enumerator.MoveNext();
                }
                else if (current == '&')
                {
                    doUseTieModifier = true;
                    enumerator.MoveNext();
                    // The second MoveNext skips the character after '&' unread. In "C4&C8" the
                    // second C is passed over, and 8 then adds 0.5 to the 1 beat already set,
                    // giving 1.5.
                    enumerator.MoveNext();
                }
                else if (Char.IsDigit(current))
                {
                    int reciprocal = GetNumber(enumerator);
                    // Without a pending tie the digits replace the length; after a tie they add to
                    // it.
                    if (!doUseTieModifier)
                    {
                        time = (4.0f / reciprocal);
                    }
                    else
                    {
                        time += (4.0f / reciprocal);
                    }
                    // Clearing the tie lets a later tie in the same note add again: "C4&C4&C4"
                    // gives 1 + 1 + 1 = 3.
                    doUseTieModifier = false;
                }
                else if (Char.IsLetter(current) || current == ',' || current == '<' || current == '>')
                {
                    if (!doUseTieModifier)
                    {
                        return;
                    }
                    else
                    {
                        time += defaultTime;
                        return;
                    }
                }
            }

            // The text ended after a tie with no digits, which adds one default length as above.
            if (doUseTieModifier)
            {
                time += defaultTime;
            }
        }

        private void SubmitNote()
        {
            // Rests (-2) and the empty marker (-1) both fail this test.
            if (note >= 0)
            {
                player.Append(note, time);
            }

            if (note == -2)
            {
                player.AppendRest(time);
            }

            // Reset so that a following setting command submits nothing.
            note = -1;
        }

        private string Preprocess(string input)
        {
            // Uppercasing comes first so lowercase MML is kept. Spaces and other characters
            // vanish, so "C 4" reads as "C4".
            char[] matches = input.ToUpper().Where(c => ValidCharacters.Contains(c)).ToArray();
            return new string(matches);
        }
    }
}
