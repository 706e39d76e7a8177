// Stand-in for the SubtitlesParser package: reads SubRip (.srt) cues.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SubtitlesParser
{
    public class SubtitleItem
    {
        /// <summary>Milliseconds.</summary>
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public List<string> Lines { get; set; } = new List<string>();
    }
}

namespace SubtitlesParser.Parsers
{
    /// <summary>
    /// A cue is an optional number line, a "00:00:01,000 --> 00:00:02,500" line and its text lines,
    /// ended by a blank line. A block without a valid time line is skipped.
    /// </summary>
    public class SrtParser
    {
        const string Arrow = "-->";

        public List<SubtitleItem> ParseStream(Stream srtStream, Encoding encoding)
        {
            var items = new List<SubtitleItem>();
            SubtitleItem item = null;
            using (var reader = new StreamReader(srtStream, encoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        item = null;
                    }
                    else if (item != null)
                    {
                        item.Lines.Add(line);
                    }
                    else if (line.Contains(Arrow))
                    {
                        string[] times = line.Split(new[] { Arrow }, StringSplitOptions.None);
                        if (tryParseTime(times[0], out int start) && tryParseTime(times[1], out int end))
                        {
                            item = new SubtitleItem { StartTime = start, EndTime = end };
                            items.Add(item);
                        }
                    }
                }
            }
            // A stream with no valid cue gives an empty list here, whereas the package's parser
            // throws.
            return items;
        }

        static bool tryParseTime(string text, out int milliseconds)
        {
            bool ok = TimeSpan.TryParseExact(text.Trim().Replace('.', ','), @"hh\:mm\:ss\,fff", CultureInfo.InvariantCulture, out TimeSpan time);
            milliseconds = (int)time.TotalMilliseconds;
            return ok;
        }
    }
}
