using SubtitlesParser;
using SubtitlesParser.Parsers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AudioBookPlayer.Kernel
{
    // This class aggregate a recent file played with information of subtitles (if any) & at ms of play
    class Mp3FileInfo
    {
        private string _fullName;

        /// <summary>
        /// Keyed by start-end interval with TimeIntervalComparer, so a lookup finds the subtitle
        /// whose span holds a time.
        /// </summary>
        private SortedList<TimeInterval, SubtitleItem> _subtitlesItems;

        private int _lastPosition;



        private string _nameFileNoExt;
        private int _lenBlockInSecs;
        private int _RepeatTimes;
        private bool _hasSubtitles;
        private int _currentPosition;
        private int _lenMP3;
        private double _timeToSync;
        private int _TimeUnits;

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                // Setting the path also refreshes NameFileNoExt.
                setNameFileNoExt(_fullName);
            }
        }

        private void setNameFileNoExt(string fullName)
        {
            this._nameFileNoExt = Path.GetFileNameWithoutExtension(fullName);
        }

        public string NameFileNoExt
         {
            get => _nameFileNoExt;
            set => _nameFileNoExt = value;
        }
        public int LastPosition { get => _lastPosition; set => _lastPosition = value; }

        public Mp3FileInfo()
        {
            this._lastPosition = 0;
            this._timeToSync = 0.0;
        }

         public int LenBlockInSecs { get => _lenBlockInSecs; set => _lenBlockInSecs = value; }
        public int RepeatTimes { get => _RepeatTimes; set => _RepeatTimes = value; }
        public bool HasSubtitles { get => _hasSubtitles; set => _hasSubtitles = value; }
        public int CurrentPosition { get => _currentPosition; set => _currentPosition = value; }
        public int LenMP3 { get => _lenMP3; set => _lenMP3 = value; }
        public double TimeToSync_ms { get => _timeToSync; set => _timeToSync = value; }
        public int TimeUnits { get => _TimeUnits; set => _TimeUnits = value; }

        // Finds in Subtitles given a time in seconds return the subtitles at time
        // searching sequentially each subtitles one by one - Linear Search - VERSION 1 - no more used for testing
        public SubtitleItem GetSubtitleItemFromSecondVersion1(double secondTime) 
        {
            SubtitleItem sItemFound = null;

            if (this._subtitlesItems != null)
            {
                // Subtitle times are in ms, so 2.5 s becomes 2500.
                int timeUnitsAsMiliSec = (int)(1000 * secondTime);       // Turn param that was in Secs into ms => values in subtitles are in ms

                // Soon all withining time of second found will be considered result, potencially many 500ms will be the result
                foreach (var subitem in _subtitlesItems.Values)
                {
                    double itemTimeStart = subitem.StartTime;                   // Start time of this subtitle
                    double itemTimeEnd = subitem.EndTime;                       // End time of this subtitle

                    // Start is inclusive and end exclusive, so at a shared boundary the later
                    // subtitle wins.
                    if (timeUnitsAsMiliSec >= itemTimeStart && timeUnitsAsMiliSec < itemTimeEnd)
                    {
                        sItemFound = subitem;
                        break;
                    }
                }
            }

            return sItemFound;
        }


        // Finds in Subtitles given a time in seconds return the subtitles at time
        // searching using sorted Dictionary (binary search) - VERSION 2
        public SubtitleItem GetSubtitleItemFromSecond(double secondTime)
        {
            SubtitleItem sItemFound = null;

            if (this._subtitlesItems != null)
            {
                // Only the key's start matters to the comparer, so 12.3 s looks up 12300 ms; the
                // +500 end is ignored.
                TimeInterval interval = new TimeInterval((int)(1000 * secondTime), (int)(1000 * secondTime) + 500);

                // The comparer's 0 means "start falls inside", so ContainsKey and the indexer find
                // the covering subtitle; null in a gap between subtitles.
                if (_subtitlesItems.ContainsKey(interval))
                {
                    sItemFound = _subtitlesItems[interval];
                }
            }

            return sItemFound;
        }


        // Loads subtitles of a given file into dictionary
        internal void LoadSubtitles()
        {

            var myFolder = Path.GetDirectoryName(_fullName);
            var basename = Path.GetFileNameWithoutExtension(_fullName);

            // The .srt must sit beside the audio with the same base name, for example book.mp3 and
            // book.srt.
            var subtitleFilename = Path.Combine(myFolder, basename + ".srt");          // Subtitles has to have the same name as mp3 with .srt extension

            SrtParser srtParser = new SrtParser();

            // Opened before the try, so a missing .srt throws out of this method and is not caught
            // below.
            StreamReader reader = new StreamReader(subtitleFilename);           // Reader to load .srt file with subtitles
            try
            {
                List<SubtitleItem> subitems = srtParser.ParseStream(reader.BaseStream, reader.CurrentEncoding);

                TimeIntervalComparer comparerTiInterval = new TimeIntervalComparer();

                this._subtitlesItems = new SortedList<TimeInterval, SubtitleItem>(comparerTiInterval);

                foreach (SubtitleItem item in subitems)
                {
                    TimeInterval time = new TimeInterval(item.StartTime, item.EndTime);          // Key is the subtitle's start - end interval
                    try
                    {
                        // An item whose start falls inside an interval already stored counts as a
                        // duplicate and is skipped, so on overlaps the earlier subtitle is kept.
                        if (!this._subtitlesItems.ContainsKey(time))
                        {
                            this._subtitlesItems.Add(time, item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // eat your exceptions
                    }
                }

                // HasSubtitles becomes true only when at least one item was stored; a failed parse
                // leaves it as it was.
                if (this._subtitlesItems.Count > 0)
                {
                    HasSubtitles = true;
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                reader.Close();
            }

        }

    }



    public class SubtitleItemComparer 
    {
        public int Compare(string x, string y)
        {
            return 0;
        }
    }


    // This class will store a pair of ints Start - End of a given time for some subtitle 
    public class TimeInterval : IComparable
    {
        /// <summary>
        /// Milliseconds, start inclusive, end exclusive.
        /// </summary>
        int _start;
        int _end;
        public int Start { get => _start; set => _start = value; }
        public int End { get => _end; set => _end = value; }

        public TimeInterval(int start, int end)
        {
            this._start = start;
            this._end = end;
        }

        /// <summary>
        /// Hash uses object identity, not Start and End.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns 0 when the start of obj falls inside this interval, 1 when it lies before it and -1 when it lies after it
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            // Only obj's start is tested against this interval; obj's end plays no part.
            int objStart = ((TimeInterval)obj).Start;     // Get Object Start time in ms args

            int found = 1;
            // For example this = 1000-3000 and obj starts at 1500: result 0, treated as equal.
            if (objStart >= this._start && objStart < this._end)
            {
                found = 0;
            }
            else if (objStart < this._start)
            {
                found = 1;
            }
            else if (objStart >= this._end)
            {
                found = -1;
            }

            return found;
        }
    }


    // Class that will be used to sort subtitles pairing start - end times
    public class TimeIntervalComparer : IComparer<TimeInterval>
    {
        /// <summary>
        /// Passes straight to TimeInterval.CompareTo, so its interval-containment rule sets the
        /// order in the SortedList.
        /// </summary>
        public int Compare(TimeInterval x, TimeInterval y)
        {
            return x.CompareTo(y);
        }

    }
}
