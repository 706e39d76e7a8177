using AudioBookPlayer.Kernel;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AudioBookPlayer
{
    // This is a single object, it stores data for any view that has to be shared
    class PlayDataMp3
    {

        // Singleton and  extra properties
        private static readonly PlayDataMp3 _instance = new PlayDataMp3();

        /// <summary>
        /// Position of the file currently loaded, as opposed to the per-file LastPosition kept in
        /// each recent entry.
        /// </summary>
        private int _currentPosition;
        private int _lenBlockInSecs;
        private int _RepeatTimes;
        private int _lenmp3;
        private Mp3FileInfo _mostRecentFile;
        /// <summary>
        ///  Recent files to be shown in gui
        /// </summary>
        private Queue<Mp3FileInfo> _recentFiles;

        /// <summary>
        /// Each instance made here has its own empty recent list; only Instance holds the shared
        /// one.
        /// </summary>
        public PlayDataMp3(int currentPos, string filename)
        {
            this._currentPosition = currentPos;
            this._Mp3FullFileName = filename;

             _recentFiles = new Queue<Mp3FileInfo>();
        }

        /// <summary>
        /// Private so that Instance is the one shared copy; "---" marks that no file has been
        /// picked yet.
        /// </summary>
        private PlayDataMp3()
        {
            this._currentPosition = 0;
            this._Mp3FullFileName = "---";

             _recentFiles = new Queue<Mp3FileInfo>();
        }

        // Returns Singleton
        public static PlayDataMp3 Instance
        {
            get { return _instance; }
        }
        public int LenBlockInSecs { get => _lenBlockInSecs; set => _lenBlockInSecs = value; }
        public int RepeatTimes { get => _RepeatTimes; set => _RepeatTimes = value; }
        public int LenMp3 { get => _lenmp3; set => _lenmp3 = value; }
        public int CurrentPosition { get => _currentPosition; set => _currentPosition = value; }
        public Mp3FileInfo MostRecentFile { get => _mostRecentFile; set => _mostRecentFile = value; }

        /// <summary>
        ///  Returns the most recently access file played by player
        /// </summary>
        /// <returns></returns>
        internal Mp3FileInfo GetRecentFile()
        {
           Mp3FileInfo fileInfo = null;
            // Returns null on an empty list; with entries this is the newest one, at the back of
            // the queue.
            if (_recentFiles.Count > 0)
            {
                fileInfo = _recentFiles.Last();
            }
            return fileInfo;
        }

        /// <summary>
        ///  Returns all recently file played by player
        /// </summary>
        /// <returns></returns>
        internal string[] GetRecentFiles()
        {
            List<string> listStrings = new List<string>();

            // Oldest first; callers that want newest first must reverse the result.
            foreach (var fileInfo in _recentFiles)
            {
                listStrings.Add(fileInfo.FullName);
            }

            return listStrings.ToArray();
        }


        public void UpdateRecentFiles(string mp3FullFileName, int currentPosition)
        {
            foreach (var fileInfo in _recentFiles)
            {
                // Compares full paths, as AddRecentFile does when it dedupes.
                if(fileInfo.FullName == mp3FullFileName)
                {
                    fileInfo.LastPosition = currentPosition;
                }
            }
        }

        public string Mp3FullFileName { get => _Mp3FullFileName; set => _Mp3FullFileName = value; }
        public string NameFile { get => _nameFile; set => _nameFile = value; }
        public Queue<Mp3FileInfo> RecentFiles { get => _recentFiles; set => _recentFiles = value; }
        private string _Mp3FullFileName;
        private string _nameFile;

        internal void AddRecentFile(Mp3FileInfo mp3DataInfo)
        {
            // A file already listed is left in place with its old position; it does not move to
            // the newest slot.
            if(existsInRecentFiles(mp3DataInfo.FullName))
            {
                return;
            }

            // The list is capped at five: once full, the oldest entry is dropped before the new
            // one is added.
            if (_recentFiles.Count < 5)
            {
                _recentFiles.Enqueue(mp3DataInfo);
            }
            else
            {
                _recentFiles.Dequeue();
                _recentFiles.Enqueue(mp3DataInfo);
            }
        }

        /// <summary>
        /// Same rules as the overload above, but builds the entry from a path and a start position.
        /// </summary>
        internal void AddRecentFile(string mp3FullName, int position)
        {
            if (existsInRecentFiles(mp3FullName))
            {
                return;
            }

            if (_recentFiles.Count < 5)
            {
                Mp3FileInfo fileInfo = new Mp3FileInfo();
                fileInfo.FullName = mp3FullName;
                fileInfo.LastPosition = position;
                _recentFiles.Enqueue(fileInfo);
            }
                else
            {
                _recentFiles.Dequeue();
                Mp3FileInfo fileInfo = new Mp3FileInfo();
                fileInfo.FullName = mp3FullName;
                fileInfo.LastPosition = position;
                _recentFiles.Enqueue(fileInfo);
            }
        }

        private bool existsInRecentFiles(string mp3FullName)
        {
            bool exists = false;
            foreach (var fileInfo in _recentFiles)
            {
                // Matches on the full path, so a same-named file from another folder is a new entry.
                if (fileInfo.FullName == mp3FullName)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }


        // Returns Mp3FileInfo if it finds filename in Recent files list
        internal Mp3FileInfo FindRecentFile(string mp3FullNameToFind)
        {
            Mp3FileInfo found = null;
            // No break, so with duplicate full paths the last match wins; null when nothing
            // matches.
            foreach (Mp3FileInfo fileInfo in _recentFiles)
            {
                if (fileInfo.FullName == mp3FullNameToFind)
                {
                    found = fileInfo;
                }
            }
            return found;
        }
    }
}
