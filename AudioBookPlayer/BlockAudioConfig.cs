/*
 * Carries the block playback settings: block length in seconds, how many times a block repeats,
 * and a duration in milliseconds, all exposed without range checks.
 */
namespace AudioBookPlayer
{
    public class BlockAudioConfig
    {
        public BlockAudioConfig()
        {
            // These defaults apply until a caller sets the properties: 15-second blocks, 2 repeats
            // and 2000 ms.
            _lenBlockInSec = 15;
            _repeatTimes = 2;
            _durationDotInMilisecs = 2000;
        }

        private int _lenBlockInSec;

        private int _repeatTimes;

        private int _durationDotInMilisecs;

        public int LenBlockInSecs
        {
            get { return _lenBlockInSec; }
            set { _lenBlockInSec = value; }
        }

        public int RepeatTimes
        {
            get { return _repeatTimes; }
            set { _repeatTimes = value; }
        }

        public int DurationDotInMilisecs
        {
            get { return _durationDotInMilisecs; }
            set { _durationDotInMilisecs = value; }
        }
    }
}
