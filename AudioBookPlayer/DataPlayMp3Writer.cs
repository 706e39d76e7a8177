/*
 * Saves and restores the recent-file list as config.txt in the app directory, which it gets
 * through the Xamarin.Forms DependencyService. Write puts a MostRecentFile line first, then one
 * [PlayDataMp3]…[End] block of eight key:value lines per recent file. Read scans the file, hands
 * each block to read, adds the result to PlayDataMp3, then looks up the most recent entry by name.
 * read matches lines by position, not by key, so write and read must change together.
 */
using AudioBookPlayer.Kernel;
using AudioBookPlayer.Kernel.IO;
using System;
using Xamarin.Forms;

namespace AudioBookPlayer
{
    class DataPlayMp3Writer
    {
        public const string NOFILES = "Select you own file(.MP3)";

        private int write(System.IO.StreamWriter sw, Mp3FileInfo playData)
        {
           
            // Resets an out-of-range position before saving, and this also changes the caller's
            // object: for example, position 900 with LenMP3 600 is saved as 0.
            if (playData.CurrentPosition > playData.LenMP3)
            {
                playData.CurrentPosition = 0;
            }

            string command;
            // Read looks for this header, and the eight lines after it must stay in the order that
            // read expects.
            sw.WriteLine("[PlayDataMp3]");

            command = string.Format("Mp3FullFileName:{0}", playData.FullName);
            sw.WriteLine(command);

            command = string.Format("LenBlockInSecs:{0}", playData.LenBlockInSecs);
            sw.WriteLine(command);

            command = string.Format("RepeatTimes:{0}", playData.RepeatTimes);
            sw.WriteLine(command);

            command = string.Format("CurrentPosition:{0}", playData.CurrentPosition);
            sw.WriteLine(command);

            command = string.Format("LastPosition:{0}", playData.LastPosition);
            sw.WriteLine(command);

            command = string.Format("LenMP3:{0}", playData.LenMP3);
            sw.WriteLine(command);

            command = string.Format("TimeToSync_ms:{0}", playData.TimeToSync_ms);
            sw.WriteLine(command);

            command = string.Format("TimeUnits:{0}", playData.TimeUnits);
            sw.WriteLine(command);

            sw.WriteLine("[End]");

            return 0;
        }

        /// <summary>
        /// Overwrites config.txt on each call, because append is false, so the file holds only the
        /// current list; the method always returns 0.
        /// </summary>
        public int Write(BlockAudioConfig blockConfig , PlayDataMp3 playData)
        {
            string command;
            // Write output file.
            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(System.IO.Path.Combine(DependencyService.Get<IDirectory>().GetAppDirectory(), "config.txt"), false))
            {
                command = string.Format("MostRecentFile:{0}", playData.MostRecentFile.FullName);
                outputFile.WriteLine(command);

                foreach (Mp3FileInfo recentFile in playData.RecentFiles)
                {
                    // Entries that carry the placeholder text are not saved, so they never come
                    // back on Read.
                    if (recentFile.FullName.IndexOf("Select you")>=0)
                    { continue; }

                    write(outputFile, recentFile);
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the eight lines that follow a [PlayDataMp3] header, one per field. If a line does
        /// not split into exactly two parts, that field keeps its old value. A non-numeric value
        /// makes int.Parse or double.Parse throw.
        /// </summary>
        private int read(System.IO.StreamReader sr, Mp3FileInfo mp3DataInfo)
        {
            string[] split;


            // FullName, which may itself hold a ':'.
            split = sr.ReadLine().Split(new Char[] { ':' }, 2);
            if (split.Length == 2)
            {
                mp3DataInfo.FullName = split[1];
            }

            // LenBlockInSecs.
            split = sr.ReadLine().Split(new Char[] { ':' });
            // Unlike the FullName split, this split has no limit, so a value that contains ':'
            // gives more than two parts and is ignored.
            if (split.Length == 2)
            {
                mp3DataInfo.LenBlockInSecs = int.Parse(split[1]);
            }

            // RepeatTime.
            split = sr.ReadLine().Split(new Char[] { ':' });
            if (split.Length == 2)
            {
                mp3DataInfo.RepeatTimes = int.Parse(split[1]); 
                // Clamps only the ends of the range: -3 becomes 1 and 250 becomes 100, while 0
                // passes through unchanged.
                if (mp3DataInfo.RepeatTimes < 0)
                { 
                    mp3DataInfo.RepeatTimes = 1;
                }
                if (mp3DataInfo.RepeatTimes > 100)
                {
                    mp3DataInfo.RepeatTimes = 100;
                }
            }

            // CurrentPosition
            split = sr.ReadLine().Split(new Char[] { ':' });
            if (split.Length == 2)
            {
                mp3DataInfo.CurrentPosition = int.Parse(split[1]);
            }

            // LastPosition
            split = sr.ReadLine().Split(new Char[] { ':' });
            if (split.Length == 2)
            {
                mp3DataInfo.LastPosition = int.Parse(split[1]);
            }


            // LenMP3
            split = sr.ReadLine().Split(new Char[] { ':' });
            if (split.Length == 2)
            {
                mp3DataInfo.LenMP3 = int.Parse(split[1]);
            }

            //TimeToSync_ms
            split = sr.ReadLine().Split(new Char[] { ':' });
            if (split.Length == 2)
            {
                mp3DataInfo.TimeToSync_ms = double.Parse(split[1]);
            }

            //TimeUnits
            split = sr.ReadLine().Split(new Char[] { ':' });
            // Stays 1 when the line has no usable value.
            mp3DataInfo.TimeUnits = 1;
            if (split.Length == 2)
            {
                mp3DataInfo.TimeUnits = int.Parse(split[1]);
            }


            // Uses the same guard as write, so a saved position past the file's length restarts at
            // 0.
            if (mp3DataInfo.CurrentPosition > mp3DataInfo.LenMP3)
            {
                mp3DataInfo.CurrentPosition = 0;
            }

            return 0;
        }

        public int Read(BlockAudioConfig blockConfig, PlayDataMp3 playData)
        {
            // Uses the same path as Write; StreamReader throws if the file does not exist yet.
            string defaultFN = System.IO.Path.Combine(DependencyService.Get<IDirectory>().GetAppDirectory(), "config.txt");

            string mostRecentFile = "";

            // Read the file and display it line by line.
            using (System.IO.StreamReader file = new System.IO.StreamReader(defaultFN))
            {
                while (!file.EndOfStream)
                {
                    string line = file.ReadLine();
                    // Any line with a ':' counts as the most recent entry, so a later matching line
                    // overwrites an earlier one.
                    string[] split = line.Split(new Char[] { ':' }, 2);

                    // Most Recent
                    if (split.Length == 2)
                    {
                        mostRecentFile = split[1];
                    }

                    // read consumes the block's eight lines but not its [End] line, which has no
                    // ':' and so leaves mostRecentFile alone. In a file written by Write, the
                    // MostRecentFile line therefore sets the name.
                    if (line.IndexOf("[PlayDataMp3]") >= 0)
                    {
                        Mp3FileInfo mp3DataInfo = new Mp3FileInfo();
                        read(file, mp3DataInfo);
                        playData.AddRecentFile(mp3DataInfo);
                    }
                } // end of while
            } //end of using

            // Runs after the loop so the lookup can see every entry added from the blocks.
            playData.MostRecentFile = playData.FindRecentFile(mostRecentFile);
            return 0;
        }
    }
}
