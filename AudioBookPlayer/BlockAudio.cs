/*
 * Holds the state of one audio block: an index, start and end bounds, a current position and a
 * count of repeats played so far. Each property wraps its field with no checks, so callers must
 * keep Start, End and CurrentPosition consistent.
 */
using System;

namespace AudioBookPlayer
{
    public class BlockAudio
    {
        public BlockAudio()
        {
            _currentRepeat=0;
        }

        private int _index;

        private int _start;

        private int _end;

        private int _currentPosition;

        private int _currentRepeat;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public int Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public int End
        {
            get { return _end; }
            set { _end = value; }
        }

        public int CurrentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = value; }
        }

        public int CurrentRepeat
        {
            get { return _currentRepeat; }
            set { _currentRepeat = value; }
        }
    }
}
