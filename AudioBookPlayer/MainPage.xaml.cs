/*
 * Plays one media file at a time through the process-wide MediaManager player and cuts it into
 * fixed-length blocks that each replay a set number of times. It also offers skip buttons, a
 * back-repeat mode for rewound spans, time-shifted subtitles and saved settings per file. The
 * constructor restores saved data or copies bundled samples, and Appearing loads the selected file
 * into the shared PlayDataMp3 record and the block list. While playing, the player's
 * PositionChanged events drive updateAllUI, which runs either the block-repeat or the back-repeat
 * check; a repeat pauses and seeks the player, and _timerWait later resumes it at
 * _returnToSecondsPlay. All these paths share _state, _currentBlock, _currentSecondsPlay and
 * _blocksAudio, and createBlocks must have run before getBlockBySeconds is used.
 */
using System;
using System.ComponentModel;

using AudioBookPlayer.Kernel.IO;
using AudioBookPlayer.Kernel;
using Xamarin.Forms;

using Mp3 = MediaManager;
using MediaManager;

using System.Threading.Tasks;
using System.Timers;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using MediaManager.Playback;
using System.Linq;

using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using MediaManager.Library;
using System.IO;

namespace AudioBookPlayer
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The page's own view of the player. ON_Current_StateChanged only ever sets Play or None,
        /// so Stop, Pause and Seeking, which the page's own code sets, last only until the next
        /// player state event. Position events are processed only in Play.
        /// </summary>
        private enum StatePlayer{
            None,
            Stop,
            Play,
            Pause,
            Seeking
        }

        /// <summary>
        /// updateAllUI tests only for BackRepeat; any other value, None included, makes it run the
        /// per-block repeat check instead.
        /// </summary>
        private enum ModeRepeat{
            None,
            BlockRepeat,
            BackRepeat
        }

        private readonly int SliderMinValue =  0;
        readonly int SliderMaxValue = 150;
        readonly int SliderStepSize = 5;
        /// <summary>
        /// Size in layout units of each tick Label built by AddTickMarksForSlider; GetOffsetFor
        /// adds 1.5 or 0.5 to the width.
        /// </summary>
        readonly int SliderTickWidth = 2;
        readonly int SliderTickHeight = 2;

        /// <summary>
        /// Not the timer's period. A quarter of it, 250 ms, is the smallest gap between two
        /// consecutive position reports that makes ON_Current_PositionChanged call updateAllUI.
        /// </summary>
        private int _intervalTimer = 1000;
        /// <summary>
        /// Resume timer for repeats. checkRepeatBlock and checkRepeatBack pause and seek, then
        /// start it with a 3 s or 2 s interval; its Elapsed handler stops it, seeks to
        /// _returnToSecondsPlay and plays. Being a System.Timers.Timer, Elapsed runs on a
        /// thread-pool thread.
        /// </summary>
        private System.Timers.Timer _timerWait;
        
        /// <summary>
        /// Block length in seconds and repeat count for the loaded file. createBlocks reads
        /// LenBlockInSecs and both repeat checks compare against RepeatTimes. Appearing copies a
        /// file's values in, and stopMp3File copies them back into the record.
        /// </summary>
        private BlockAudioConfig _blockAudioConfig;
        /// <summary>
        /// Consecutive blocks starting at second 0. createBlocks rebuilds the list and with it
        /// resets _currentBlock and every repeat count; the list is null until the first
        /// createBlocks.
        /// </summary>
        private List<BlockAudio> _blocksAudio;
        /// <summary>
        /// Shared PlayDataMp3 singleton that holds the recent-file records, the selected path and
        /// the current position in whole seconds.
        /// </summary>
        internal PlayDataMp3 _dataMp3;

        /// <summary>
        /// Index into _blocksAudio. It can leave the valid range, through checkRepeatBlock passing
        /// the last block or the next/previous buttons, so lookups go through getBlockByIndex and
        /// its null result.
        /// </summary>
        private int _currentBlock;
        /// <summary>
        /// The page's copy of the playback position in whole seconds. updateAllUI sets it at the
        /// end of each pass, seeks and repeats set it directly, and stopMp3File saves it as the
        /// file's position.
        /// </summary>
        private int _currentSecondsPlay;
        /// <summary>
        /// Second at which ON_timerWait_Elapsed restarts playback after a repeat pause.
        /// </summary>
        private int _returnToSecondsPlay;
        /// <summary>
        /// True only from the end of the constructor to the first Appearing. It forces that first
        /// Appearing to load the selected file even though the path has not changed.
        /// </summary>
        private bool m_bCreated = false;
        /// <summary>
        /// Position in ms of the previous PositionChanged report. -1 means there is none yet, so
        /// the first report only sets the baseline.
        /// </summary>
        double m_prevPositionTime = -1;
        /// <summary>
        /// Record of the file started by playMp3File, into which PositionChanged writes the live
        /// position. openMp3FileAsync clears it, and while it is null no position is written back.
        /// </summary>
        Mp3FileInfo _currentMP3;
        IMediaItem _ImediaCurrentPlay;
        /// <summary>
        /// Offset in ms added to the playback position before the subtitle lookup. The stepper sets
        /// it from seconds, e.g. 1.5 becomes 1500.
        /// </summary>
        private int _miliSecondToSycnSubtitles;
        /// <summary>
        /// 0 until the exit interstitial is requested. It is incremented on the request and again
        /// when the ad closes, so the request happens at most once.
        /// </summary>
        private int _counterViewIntersectialAds;
        StatePlayer _state;
        ModeRepeat _modeRepeat;
        /// <summary>
        /// Back-repeat span in seconds. The start is where a rewind landed and the end is where it
        /// was made; checkRepeatBack fires once the position passes the end.
        /// </summary>
        double _blockEndTimeBack;
        double _blockIniTimeBack;
        /// <summary>
        /// Passes wanted, parsed from the repeatBack entry, and passes done. When the count reaches
        /// the target, back-repeat ends and the count returns to 0.
        /// </summary>
        int _timesToRepeatBack;
        int _numberRepeatBacks;
        private bool bCanShowIntersectialAds;

        /// <summary>
        /// Subscribes to the player before restoring data, and sets m_bCreated last so the first
        /// Appearing takes the full-load branch.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            this.Appearing += MainPage_Appearing;
            this.Disappearing += MainPage_Disappearing;
            // CrossMediaManager.Current is process-wide, so these handlers see every state and
            // position change of the player, whichever page is showing.
            MediaManager.CrossMediaManager.Current.PositionChanged += ON_Current_PositionChanged;
            MediaManager.CrossMediaManager.Current.StateChanged += ON_Current_StateChanged;

            _timerWait = new System.Timers.Timer();
            _timerWait.Elapsed += ON_timerWait_Elapsed;

            _blockAudioConfig = new BlockAudioConfig();
            _dataMp3 = PlayDataMp3.Instance;

           
            _state = StatePlayer.None;
            _modeRepeat = ModeRepeat.None;

            // Must follow the creation of _blockAudioConfig and _dataMp3, which it fills from the
            // saved file or from the bundled samples.
            readConfigData();
            m_prevPositionTime = -1;

            _miliSecondToSycnSubtitles = 0;            
            // Icon setup is best effort. The first failure skips the icons of all remaining
            // buttons and is swallowed, so construction continues.
            try{
                Button previousButton = this.FindByName<Button>("previousBlockBttn");
                previousButton.ImageSource = ImageSource.FromFile("baseline_skip_previous_24.xml");

                Button nextButton = this.FindByName<Button>("nextBlockBttn");
                nextButton.ImageSource = ImageSource.FromFile("baseline_skip_next_24.xml");

                Button playPauseButton = this.FindByName<Button>("playPauseBttn");
                playPauseButton.ImageSource = ImageSource.FromFile("twotone_play_circle_outline_24.xml");

                Button stopButton = this.FindByName<Button>("stopBttn");
                stopButton.ImageSource = ImageSource.FromFile("twotone_stop_24.xml");

                Button back30Button = this.FindByName<Button>("back30secBttn");
                back30Button.ImageSource = ImageSource.FromFile("twotone_replay_30_24.xml");

                Button back10Button = this.FindByName<Button>("back10secBttn");
                back10Button.ImageSource = ImageSource.FromFile("twotone_replay_10_24.xml");

                Button back5Button = this.FindByName<Button>("back5secBttn");
                back5Button.ImageSource = ImageSource.FromFile("twotone_replay_5_24.xml");

                Button forward5Button = this.FindByName<Button>("forward5secBttn");
                forward5Button.ImageSource = ImageSource.FromFile("twotone_forward_5_24.xml");

                Button forward10Button = this.FindByName<Button>("forward10secBttn");
                forward10Button.ImageSource = ImageSource.FromFile("twotone_forward_10_24.xml");

                Button forward30Button = this.FindByName<Button>("forward30secBttn");
                forward30Button.ImageSource = ImageSource.FromFile("twotone_forward_30_24.xml");

            }catch(Exception){}

            MTAdView adView = (MTAdView)this.FindByName("myAds");
            adView.AdsId = "<ADMOB_BANNER_AD_UNIT_ID>";

            m_bCreated = true;

        }
        

        /// <summary>
        /// Playing becomes Play; every other player state, such as paused, stopped or buffering,
        /// becomes None. ON_Current_PositionChanged then ignores position reports until playback
        /// resumes.
        /// </summary>
        private void ON_Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
        {
            if(e.State == MediaManager.Player.MediaPlayerState.Playing){
                _state = StatePlayer.Play;
            }else{
                _state = StatePlayer.None;
            }
        }


        /// <summary>
        /// Restores saved settings and the recent list. If reading throws, the bundled samples are
        /// installed and the last of them becomes the selection. It then makes the mp3FileSelected
        /// property name MostRecentFile, seeks the player to that file's saved second, shows
        /// position and length, and builds blocks over LenMP3. Any exception in the outer block,
        /// including one from installing the samples, sets the selection to NOFILES instead.
        /// </summary>
        private void readConfigData(){
            string sCurrentPosition;
            string sEndPosition;

            DataPlayMp3Writer playMp3ConfigReader = new DataPlayMp3Writer();
            Label ltEndPosition = this.FindByName<Label>("endPositionMp3");
            Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
            try{
            try
            {
                playMp3ConfigReader.Read(_blockAudioConfig, _dataMp3);
            }catch(Exception)
            {
                //pre-install mp3/Mp4
                loadPreInstallMp3(_blockAudioConfig, _dataMp3);
                Application.Current.Properties["mp3FileSelected"] = _dataMp3.MostRecentFile.FullName;
            }
            // Application.Current.Properties is a dictionary: the key is added when absent and
            // overwritten otherwise.
            if(!Application.Current.Properties.ContainsKey("mp3FileSelected")){
                Application.Current.Properties.Add("mp3FileSelected", _dataMp3.MostRecentFile.FullName);
            }else
            {
                Application.Current.Properties["mp3FileSelected"] = _dataMp3.MostRecentFile.FullName;
            }


            // If the file is not in the recent list this is null. The next line then throws, and
            // the outer catch records NOFILES.
            var mp3File = _dataMp3.FindRecentFile(_dataMp3.MostRecentFile.FullName);
            
            MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(mp3File.CurrentPosition));

            sCurrentPosition = FormatHHMMSSFromSeconds(mp3File.CurrentPosition);            
            Device.BeginInvokeOnMainThread(() =>
            {
                ltCurrentPosition.Text = sCurrentPosition;
            });

            
            
            int endPosition = mp3File.LenMP3;
            sEndPosition = FormatHHMMSSFromSeconds(endPosition);            
            Device.BeginInvokeOnMainThread(() =>
            {
                ltEndPosition.Text = sEndPosition;
            });
            
            // A LenMP3 of 0 or less makes createBlocks fall back to the slider's Maximum.
            createBlocks(endPosition);
            } catch (Exception){
                Application.Current.Properties["mp3FileSelected"] = DataPlayMp3Writer.NOFILES;
            }
        }

        /// <summary>
        /// Copies a packaged Android asset to a file path, deleting any existing target first.
        /// Exceptions, such as one for a missing asset, go to the caller.
        /// </summary>
        public static void CopyAssetFile(string from, string to)
        {
            if (System.IO.File.Exists(to))
            {
                System.IO.File.Delete(to);
            }
            using (var asset = Android.App.Application.Context.Assets.Open(from))
            {
                using (var file = File.Create(to))
                {
                    asset.CopyTo(file);
                }
            }
          
            
        }

        /// <summary>
        /// Registers four bundled media files with 60-second blocks, 2 repeats and time unit 1,
        /// which is minutes in the picker. A media file and its same-named .srt are copied only
        /// when the media file is not yet in the app directory, so later runs reuse the copies.
        /// Each file becomes MostRecentFile in turn, which leaves the last one selected.
        /// </summary>
        private void loadPreInstallMp3(BlockAudioConfig blockAudioConfig, PlayDataMp3 dataMp3){
            List<string> mp3Files = new List<string>();
            mp3Files.Add("ExampleLEVEL2TheYoungKingoftheBlackIslands.mp3");
            mp3Files.Add("Example_LEVEL_4_ExamCAE.mp3");
            mp3Files.Add("TED_Talks_JamesWebbSpaceTelescope.mp4");
            mp3Files.Add("Japanese_MikuRealJapanese.mp3");            

            IDirectory directory = DependencyService.Get<IDirectory>();
            string directoryOut = directory.GetAppDirectory();
            foreach (var fileMp3 in mp3Files){
                Mp3FileInfo file = new Mp3FileInfo();            
                file.FullName = Path.Combine(directoryOut, fileMp3);
                file.RepeatTimes = 2;
                file.LenBlockInSecs = 60;
                file.TimeUnits=1;
                if (!System.IO.File.Exists(file.FullName))
                {
                    CopyAssetFile(fileMp3, file.FullName);
                    // The subtitle asset shares the media's base name, e.g. name.mp4 gives
                    // name.srt, which is the file existSubtitlesFile looks for next to the media.
                    string fileNameSrt = Path.ChangeExtension(fileMp3, "srt");
                    string fullNameSrt = Path.Combine(directoryOut, fileNameSrt);                                        
                    CopyAssetFile(fileNameSrt, fullNameSrt);
                }
                dataMp3.AddRecentFile(file);
                dataMp3.MostRecentFile = file;
            }
            // These global defaults last only until Appearing copies the selected file's
            // LenBlockInSecs and RepeatTimes over them.
            blockAudioConfig.LenBlockInSecs = 1;
            blockAudioConfig.RepeatTimes = 3;
            blockAudioConfig.DurationDotInMilisecs = 2000;


        }

        /// <summary>
        /// Pushes a full snapshot to the UI, with each assignment queued on the main thread in this
        /// order. The block label uses the _currentBlock field, and the slider Maximum changes only
        /// when lastPosition is positive. timeSyncSubtitles, in ms, drives both the sync label and
        /// the stepper: 1500 gives "1.5s" and a stepper value of 1.5.
        /// </summary>
        private void UpdateUIThread2(string sCurrentPosition, string endPosition, int currentBlock, int currentMinute, int lastPosition, double timeSyncSubtitles)
        {
            BlockAudio currentBlockTmp = this.getBlockByIndex(_currentBlock);
            if(currentBlockTmp != null){
              
                Device.BeginInvokeOnMainThread(() =>
                {
                    ltCurrentBlock.Text = string.Format("Current block: {0}     {1}/{2}",
                                                              _currentBlock, currentBlockTmp.CurrentRepeat, _blockAudioConfig.RepeatTimes);
                });
            }

            Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
            Device.BeginInvokeOnMainThread(() =>
            {
                ltCurrentPosition.Text = sCurrentPosition;
            });
            Slider aSliderMp3 = this.FindByName<Slider>("sliderMp3");
            Device.BeginInvokeOnMainThread(() =>
            {
                aSliderMp3.Value = currentMinute;
            });


            Label ltEndPosition = this.FindByName<Label>("endPositionMp3");
            Device.BeginInvokeOnMainThread(() =>
            {
                ltEndPosition.Text = endPosition;
            });

            if(lastPosition>0){
                Device.BeginInvokeOnMainThread(() =>
                {
                    aSliderMp3.Maximum = lastPosition;                    
                });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                secondSync.Text = (timeSyncSubtitles/1000.0).ToString("0.#") + "s";

            });

            // The stepper works in seconds; stepperSubtitlesSync_ValueChanged multiplies by 1000
            // to get back to ms.
            double timeSeg = timeSyncSubtitles/1000.0;
            Device.BeginInvokeOnMainThread(() =>
            {
                steeperSubtitlesSync.Value = timeSeg;

            });

        }



        private void MainPage_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on every display, including the return from SelectFilePage. The full load runs on
        /// the first display, or when the mp3FileSelected property names a file other than
        /// _dataMp3.Mp3FullFileName. A null or "---" selection restores MostRecentFile, and an
        /// empty property store only refreshes the block fields. When the page was already created
        /// and the selection is unchanged, nothing is done.
        /// </summary>
        private void MainPage_Appearing(object sender, EventArgs e)
        {
            Slider sliderMp3Local = this.FindByName<Slider>("sliderMp3");

            string sEndPosition;
            if (Application.Current.Properties.Count > 0)
            {
                // The as cast yields null for a non-string value, and after the first display that
                // sends control to the MostRecentFile branch.
                var mp3FileSelected = Application.Current.Properties["mp3FileSelected"] as string;
                if (m_bCreated == true ||
                    (mp3FileSelected != null && mp3FileSelected != "---"))
                {
                    if(m_bCreated == true || _dataMp3.Mp3FullFileName != mp3FileSelected){
                       m_bCreated = false;
                        _dataMp3.Mp3FullFileName = mp3FileSelected;

                        // A path not yet in the recent list gets a new record with position 0,
                        // LastPosition 100 and the current block settings, and is then added to
                        // the list.
                        Mp3FileInfo mp3File = findRecentFile(mp3FileSelected);
                        if (mp3File == null)
                        {
                            mp3File = new Mp3FileInfo();
                            mp3File.FullName = _dataMp3.Mp3FullFileName;
                            mp3File.CurrentPosition = 0;
                            mp3File.LastPosition = 100;
                            mp3File.LenBlockInSecs = _blockAudioConfig.LenBlockInSecs;
                            mp3File.RepeatTimes = _blockAudioConfig.RepeatTimes;
                            _dataMp3.CurrentPosition = 0;
                            mp3File.HasSubtitles = false;

                            // Subtitles count as present when a .srt with the same base name sits
                            // next to the media; HasSubtitles is cleared just before the check.
                            if(existSubtitlesFile(mp3File.FullName))
	                        {
                                mp3File.LoadSubtitles();
                                Label lt = this.FindByName<Label>("subtitles");
                                lt.Text = "Activate subtitles";
                            }
                            else{
                                Label lt = this.FindByName<Label>("subtitles");
                                lt.Text = "No found subtitles";
                            }

                            
                            _dataMp3.AddRecentFile(mp3File);
                        }
                        else{
                            // While playing, the live _currentSecondsPlay replaces the stored
                            // position, so showing the page again does not move the slider back to
                            // an older saved second.
                            if (MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Playing)
                            {
                                mp3File.CurrentPosition = _currentSecondsPlay;
                            }
                            _dataMp3.CurrentPosition = mp3File.CurrentPosition;     
                            mp3File.HasSubtitles = false;
                            if (existSubtitlesFile(mp3File.FullName))
                            {
                                mp3File.LoadSubtitles();
                                Label lt = this.FindByName<Label>("subtitles");
                                var fileSubtitles = Path.GetFileName(mp3File.FullName);
                                fileSubtitles = Path.ChangeExtension(fileSubtitles,"srt");
                                lt.Text = string.Format("Activate subtitles from:{0}", fileSubtitles);
                            }
                            else{
                                Label lt = this.FindByName<Label>("subtitles");
                                lt.Text = "No found subtitles";
                            }
                        }

                        _dataMp3.AddRecentFile(mp3FileSelected, 0);

                        Button currentMp3FileButton = this.FindByName<Button>("currentMp3FileButton");
                        string fileName = Path.GetFileName(mp3FileSelected);
                        
                        currentMp3FileButton.Text = fileName;

                        Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
                        string sCurrentPosition = FormatHHMMSSFromSeconds(_dataMp3.CurrentPosition);
                        ltCurrentPosition.Text = sCurrentPosition;

                        

                        // LenMP3 is known only after playMp3File has read the media duration;
                        // until then the slider spans 0 to 100.
                        if (mp3File.LenMP3 > 0)
                        {
                            sliderMp3.Maximum = mp3File.LenMP3;
                        }
                        else{
                            sliderMp3.Maximum = 100;
                        }

                        if (sliderMp3Local != null)
                        {
                            sliderMp3Local.Value = _dataMp3.CurrentPosition;
                        }
                        // Both Value assignments target the same slider, since sliderMp3Local is
                        // the sliderMp3 element found by name. In both branches they set the same
                        // second, the record's position.
                        sliderMp3.Value = mp3File.CurrentPosition;

                        // The file's block settings must be in _blockAudioConfig before
                        // createBlocks and updateBlockDataUI read them.
                        _blockAudioConfig.LenBlockInSecs = mp3File.LenBlockInSecs;
                        _blockAudioConfig.RepeatTimes = mp3File.RepeatTimes;
                        _dataMp3.LenMp3 = mp3File.LenMP3;
                        createBlocks(_dataMp3.LenMp3);
                        if (_dataMp3.MostRecentFile != null)
                        {
                            // TimeUnits 0 selects index 0 (Seconds) and any other value index 1
                            // (minutes), matching stopMp3File. The index must be set before
                            // updateBlockDataUI, which converts LenBlockInSecs by it.
                            if (mp3File.TimeUnits == 0)
                            {
                                cbBlockTimeUnits.SelectedIndex = 0;
                            }
                            else
                            {
                                cbBlockTimeUnits.SelectedIndex = 1;    
                            }
                        }
                        else
                        {
                            cbBlockTimeUnits.SelectedIndex = 1;
                        }


                        updateBlockDataUI(_blockAudioConfig);
                        sEndPosition = FormatHHMMSSFromSeconds(mp3File.LenMP3);
                    
                        // Queued after the direct Maximum assignment above, so when LastPosition
                        // is positive the slider Maximum ends as LastPosition.
                        UpdateUIThread2(sCurrentPosition, sEndPosition, _currentBlock, 
                                _dataMp3.CurrentPosition, mp3File.LastPosition, mp3File.TimeToSync_ms);


                        return;
                    }
                    
                }else{
                    
                    // Fallback for a null or "---" selection: the most recent record becomes the
                    // selection, and nothing happens when there is none.
                    var currentMP3 = _dataMp3.MostRecentFile;
                    if(currentMP3 == null){
                        return;
                    }    


                    Application.Current.Properties["mp3FileSelected"] = currentMP3.FullName;
                    _dataMp3.Mp3FullFileName = currentMP3.FullName;
                    var fileName = Path.GetFileName(mp3FileSelected);
                    
                    currentMp3FileButton.Text = fileName;
                    
                    _dataMp3.CurrentPosition = currentMP3.CurrentPosition;
                    var sCurrentPosition = FormatHHMMSSFromSeconds(_dataMp3.CurrentPosition);
                    ltCurrentPositionMp3.Text = sCurrentPosition;
                    if (currentMP3.LastPosition > 0)
                    {
                        sliderMp3.Maximum = currentMP3.LastPosition;
                    }
                    else{
                        sliderMp3.Maximum = 100;
                    }
                    sliderMp3.Value = currentMP3.CurrentPosition;

                    _blockAudioConfig.LenBlockInSecs = currentMP3.LenBlockInSecs;
                    _blockAudioConfig.RepeatTimes = currentMP3.RepeatTimes;
                    // Uses the length kept from the previous load; a value of 0 or less falls back
                    // to the slider Maximum just set.
                    createBlocks(_dataMp3.LenMp3);
                    updateBlockDataUI(_blockAudioConfig);
                    return;

                }
            }else{
                updateBlockDataUI(_blockAudioConfig);
            }

           
        }

        /// <summary>
        /// Builds the sibling subtitle path, e.g. /books/a.mp3 gives /books/a.srt, and reports
        /// whether that file exists.
        /// </summary>
        private bool existSubtitlesFile(string fullName)
        {
            var dir = Path.GetDirectoryName(fullName);
            var file = Path.GetFileNameWithoutExtension(fullName);
            var fileSubtile = Path.Combine(dir, file + ".srt");

            return File.Exists(fileSubtile);
            
        }

        private Mp3FileInfo findRecentFile(string mp3FullNameSelected){
            return _dataMp3.FindRecentFile(mp3FullNameSelected);
        }

        /// <summary>
        /// Shows the block length in the picker's unit, the repeat count, the file name, the
        /// position and the length, then selects the block containing the position. It reads
        /// _blockAudioConfig, not its parameter. In minutes mode the length is integer-divided by
        /// 60, so 150 s shows 2. Anything under 60 s gives 0, so the config is raised to 60 s and 1
        /// is shown, without rebuilding the blocks.
        /// </summary>
        private void updateBlockDataUI(BlockAudioConfig blockAudio){
            Entry ltBlockLenSecs = this.FindByName<Entry>("blockLenSecs");
            Entry ltRepeatBlock = this.FindByName<Entry>("repeatBlock");


            int blockLen = 0;
            if(cbBlockTimeUnits.SelectedIndex == 1 ){
                blockLen = _blockAudioConfig.LenBlockInSecs / 60;
                if(blockLen <= 0){
                    blockLen = 1;
                    _blockAudioConfig.LenBlockInSecs = 60;
                }
            }else{
                blockLen = _blockAudioConfig.LenBlockInSecs;
            }
            ltBlockLenSecs.Text = blockLen.ToString();
            ltRepeatBlock.Text = _blockAudioConfig.RepeatTimes.ToString();


            Button currentMp3FileButton = this.FindByName<Button>("currentMp3FileButton");
            var fileName = Path.GetFileName(_dataMp3.Mp3FullFileName);
            currentMp3FileButton.Text = fileName;


            Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
            string sCurrentPosition = FormatHHMMSSFromSeconds(_dataMp3.CurrentPosition);
            ltCurrentPosition.Text = sCurrentPosition;

            // Null when the position lies outside every block; the block label then keeps its old
            // text.
            var blockSelected = getBlockBySeconds(_dataMp3.CurrentPosition);
            // The end label is taken from the slider Maximum, so it matches whatever Maximum was
            // last set to.
            var sEndPosition = FormatHHMMSSFromSeconds((int)sliderMp3.Maximum);
            endPositionMp3.Text = sEndPosition;
            if (blockSelected != null)
            {
                _currentBlock = blockSelected.Index;
                ltCurrentBlock.Text = string.Format("Current block: {0}     {1}/{2}",
                                                          _currentBlock, blockSelected.CurrentRepeat, _blockAudioConfig.RepeatTimes);
            }
            

            sliderMp3.Value = _dataMp3.CurrentPosition;

        }

        /// <summary>
        /// The returned Task is not awaited; navigation continues after the handler returns.
        /// </summary>
        private void currentMp3FileButton_Clicked(object sender, EventArgs e)
        {
            this.openMp3FileAsync();
        }

        /// <summary>
        /// Saves the live position into the current file's record. It then zeroes the shared
        /// position and clears _currentMP3, so position reports stop writing into the old record.
        /// On return, Appearing reloads if the mp3FileSelected property names a different file.
        /// </summary>
        private async Task openMp3FileAsync(){
            var currentFile = findRecentFile(_dataMp3.Mp3FullFileName);
            if(currentFile != null){
                currentFile.CurrentPosition = _dataMp3.CurrentPosition;
            }
            _dataMp3.CurrentPosition = 0;
            _currentMP3 = null;
            await Navigation.PushAsync(new SelectFilePage());
        }

        private async void playBttn_Clicked(object sender, EventArgs e)
        {
            await playMp3File();
        }

        private void stopBttn_Clicked(object sender, EventArgs e)
        {
            stopMp3File();
        }
        /// <summary>
        /// State and repeat mode are cleared before the player stops, so position reports raised
        /// while stopping are ignored and back-repeat does not carry into the next play. The saved
        /// position is _currentSecondsPlay; callers that finish the media set it to 0 first, so the
        /// file restarts from the beginning. The record, time unit and block settings are then
        /// written through DataPlayMp3Writer, and the block entries are enabled again.
        /// </summary>
        private async Task stopMp3File()
        {
            _state = StatePlayer.Stop;
            _modeRepeat = ModeRepeat.None;
            _numberRepeatBacks = 0;            
            
            await MediaManager.CrossMediaManager.Current.Stop();

            _dataMp3.CurrentPosition = _currentSecondsPlay;
            _dataMp3.UpdateRecentFiles(_dataMp3.Mp3FullFileName, _dataMp3.CurrentPosition);

            var mp3FullNameSelected = Application.Current.Properties["mp3FileSelected"] as string;
            updateConfiguracionInFile(mp3FullNameSelected);

            // SelectedItem "Seconds" maps to TimeUnits 0 and anything else to 1; Appearing maps
            // these back to picker indexes.
            if((string)cbBlockTimeUnits.SelectedItem == "Seconds"){
                _dataMp3.MostRecentFile.TimeUnits = 0;
            }else
            {
                _dataMp3.MostRecentFile.TimeUnits = 1;
            }   

            DataPlayMp3Writer playMp3ConfigWriter = new DataPlayMp3Writer();
            playMp3ConfigWriter.Write(_blockAudioConfig,_dataMp3);
            blockLenSecs.IsEnabled = true;
            repeatBlock.IsEnabled = true;

            playPauseBttn.ImageSource = ImageSource.FromFile("twotone_play_circle_outline_24.xml");
        }


        private void SetPositionMp3(int seconds) {
          MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(_dataMp3.CurrentPosition));
        }

        /// <summary>
        /// Plays the selected file and jumps to second 65.
        /// </summary>
        async Task playMp3FileTest(){
            var mp3FullNameSelected = Application.Current.Properties["mp3FileSelected"] as string;
            var mediaItem = await CrossMediaManager.Current.Extractor.CreateMediaItem(mp3FullNameSelected);
            await CrossMediaManager.Current.Play(mp3FullNameSelected);
            await MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(65));
        }


        /// <summary>
        /// Toggles playback. If the player is playing, it pauses and enables the block entries
        /// again. If it is paused, playback resumes where it stopped. In any other state the file
        /// is started. Its duration is read first, and playback starts and seeks to the saved
        /// second. Then the blocks are rebuilt over the duration, the block containing the position
        /// becomes current, and the record is bound to _currentMP3 so that position reports update
        /// it.
        /// </summary>
        private async Task playMp3File(){
          
            
            if (MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Playing){
                Button playPauseButton = this.FindByName<Button>("playPauseBttn");
                playPauseButton.ImageSource = ImageSource.FromFile("twotone_play_circle_outline_24.xml");
                await MediaManager.CrossMediaManager.Current.Pause();
                _state = StatePlayer.Pause;
                blockLenSecs.IsEnabled = true;
                repeatBlock.IsEnabled = true;
            }
            else if (Application.Current.Properties.Count > 0)
            {
                var mp3FullNameSelected = Application.Current.Properties["mp3FileSelected"] as string;
                if (mp3FullNameSelected != null){
                    if(MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Paused){
                        // The entries stay disabled while playing, so the block layout cannot
                        // change under the repeat checks.
                        blockLenSecs.IsEnabled = false;
                        repeatBlock.IsEnabled = false;
                        await MediaManager.CrossMediaManager.Current.Play();
                        
                        Button playPauseButton = this.FindByName<Button>("playPauseBttn");
                        playPauseButton.ImageSource = ImageSource.FromFile("twotone_pause_circle_outline_24.xml");
                    }else{
                        Button playPauseButton = this.FindByName<Button>("playPauseBttn");
                        playPauseButton.ImageSource = ImageSource.FromFile("twotone_pause_circle_outline_24.xml");
                        // The duration is truncated to whole seconds, e.g. 125.8 s gives 125, and
                        // that value sizes the blocks, the slider and the record.
                        var imediaItem = await CrossMediaManager.Current.Extractor.CreateMediaItem(mp3FullNameSelected);
                        Int32 lenMp3 = (int)imediaItem.Duration.TotalSeconds;
                        await CrossMediaManager.Current.Play(mp3FullNameSelected);
                        // The seek follows Play because the player needs the file loaded first.
                        // The target is the second restored by Appearing or saved at the last
                        // stop.
                        await CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(_dataMp3.CurrentPosition));

                        
                        _dataMp3.MostRecentFile = _dataMp3.FindRecentFile(mp3FullNameSelected);
                    
                        createBlocks(lenMp3);
                        var blockSelected = getBlockBySeconds(_dataMp3.CurrentPosition);
                        // A saved position past the blocks gives null, and playback then starts in
                        // block 0.
                        if (blockSelected != null)
                        {
                            _currentBlock = blockSelected.Index;
                        }

                        _dataMp3.MostRecentFile = _dataMp3.FindRecentFile(mp3FullNameSelected);

                        _currentSecondsPlay = _dataMp3.CurrentPosition;

                        Slider sliderMp3 = this.FindByName<Slider>("sliderMp3");
                        if(lenMp3 > 0){
                            sliderMp3.Maximum = lenMp3;
                        }

                        blockLenSecs.IsEnabled = false;
                        repeatBlock.IsEnabled = false;

                        // mp3File and _currentMP3 are the same object, so the next two lines write
                        // the same field.
                        Mp3FileInfo mp3File = _dataMp3.FindRecentFile(_dataMp3.MostRecentFile.FullName);
                        _currentMP3 = mp3File;
                        mp3File.LenMP3 = lenMp3;
                        _currentMP3.LenMP3 = lenMp3;
                        _dataMp3.LenMp3 = lenMp3;

                        Label ltEndPosition = this.FindByName<Label>("endPositionMp3");
                        string sEndPosition = FormatHHMMSSFromSeconds(lenMp3);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ltEndPosition.Text = sEndPosition;
                        });
                    }
                }
            }
        }
        


        /// <summary>
        /// Handles each position report while _state is Play. It writes the whole-second position
        /// into the current record and calls updateAllUI only when this report is at least 250 ms
        /// from the previous one. Subtitles are refreshed on every report. The baseline moves on
        /// every report, so the test compares consecutive reports. Reports 1000 ms apart each
        /// trigger updateAllUI, reports 100 ms apart never do, and any seek of more than 250 ms in
        /// either direction does.
        /// </summary>
        private void ON_Current_PositionChanged(object sender, MediaManager.Playback.PositionChangedEventArgs e){
        
            if(_state != StatePlayer.Play){                
                return;
            }

            
            var currentPositionMiliSecs = e.Position.TotalMilliseconds;
            var currentPositionSeg = (int)(currentPositionMiliSecs / 1000.0);
            string sCurrentPosition = FormatHHMMSSFromSeconds(currentPositionSeg);
            if(_currentMP3 != null){
                // Truncates, e.g. 61999 ms gives second 61.
                _currentMP3.CurrentPosition = (int)(currentPositionMiliSecs / 1000.0);
                _dataMp3.CurrentPosition = _currentMP3.CurrentPosition;
            }

            if (m_prevPositionTime < 0)
            {
                m_prevPositionTime = currentPositionMiliSecs;
            }
            else{
                double diference = Math.Abs(currentPositionMiliSecs-m_prevPositionTime);
                m_prevPositionTime = currentPositionMiliSecs;
                if(diference >= (this._intervalTimer/4)){
                    updateAllUI(currentPositionMiliSecs);
                }
                
            }

            if(_currentMP3 != null){
                if (_currentMP3.HasSubtitles){
                    
                    // A positive offset looks ahead, e.g. position 10000 ms with offset 1500 looks
                    // up second 11.5.
                    var currentPositionMiliSecs2 = currentPositionMiliSecs + _miliSecondToSycnSubtitles;
                    updateSubtitles(currentPositionMiliSecs2);
                }
            }

            return;
        }
        /// <summary>
        /// Looks subtitles up through MostRecentFile, not through _currentMP3. When no item covers
        /// the second, the label keeps its previous text; when the file has no subtitles, the label
        /// says so. Each subtitle line is followed by a newline.
        /// </summary>
        private void updateSubtitles(double currentPosition_ms){
            if (_dataMp3.MostRecentFile != null)
            {
                if (_dataMp3.MostRecentFile.HasSubtitles)
                {
                    double currentPositionSeg = currentPosition_ms / 1000.0;
                    SubtitlesParser.SubtitleItem subtitleItem = _dataMp3.MostRecentFile.GetSubtitleItemFromSecond(currentPositionSeg);
                    if (subtitleItem != null)
                    {
                        Label ltSubtitles = this.FindByName<Label>("subtitles");
                        StringBuilder sb = new StringBuilder();
                        foreach (var line in subtitleItem.Lines)
                        {
                            sb.AppendLine(line);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ltSubtitles.Text = sb.ToString();
                        });
                    }

                }else{
                    Label ltSubtitles = this.FindByName<Label>("subtitles");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ltSubtitles.Text = "No subtitles found";
                    });
                }
            }
        }

        /// <summary>
        /// Cuts [0, lenSecs) into pieces of LenBlockInSecs, e.g. 125 s with 60 s blocks gives
        /// [0,60), [60,120) and [120,180), so the last block can run past the end. LenBlockInSecs
        /// must be positive, or initBlock never advances. Old blocks and their repeat counts are
        /// discarded, and _currentBlock returns to 0.
        /// </summary>
        private void createBlocks(Int32 lenSecs){
            Int32 initBlock = 0;
            Int32 endBlock = lenSecs;
            // An unknown length of 0 or less uses the slider Maximum instead, e.g. the 100 that
            // Appearing sets for a new file.
            if(endBlock <= 0){
                endBlock = (int)this.FindByName<Slider>("sliderMp3").Maximum;
            }

            _blocksAudio = new List<BlockAudio>();
            _currentBlock = 0;
            int i = 0;
            while(initBlock<endBlock){
                BlockAudio audioBlock = new BlockAudio();
                audioBlock.Index = i;
                audioBlock.Start = initBlock;
                audioBlock.End = initBlock + _blockAudioConfig.LenBlockInSecs;
                _blocksAudio.Add(audioBlock);
                i++;
                initBlock = audioBlock.End;
            }
        }

        /// <summary>
        /// Formats whole seconds as mm:ss, or as hh:mm:ss once TimeSpan.Hours is above 0, e.g. 125
        /// gives "02:05" and 3725 gives "01:02:05". Hours is the 0–23 component, so whole days are
        /// not shown.
        /// </summary>
        private string FormatHHMMSSFromSeconds(int seconds)
        {
            string text = "";
            TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
            if(timeSpan.Hours>0){
                text = string.Format("{0:D2}:{1:D2}:{2:D2}",timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);   
            }else{
                text = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);    
            }


            return text;
        }

        /// <summary>
        /// Same layout for fractional seconds. Only the whole hour, minute and second components
        /// are printed, so 65.9 gives "01:05".
        /// </summary>
        private string FormatHHMMSSFromSeconds(double seconds)
        {
            string text = "";
            TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
            if (timeSpan.Hours > 0){
                text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);   
            }else{
                text = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);   
            }
            return text;
        }

        /// <summary>
        /// One throttled tick of playback logic. The repeat check runs first: back-repeat while
        /// that mode is on, otherwise the block check. A block restart ends the tick at once, so
        /// the old position is not recorded. After that the position label and slider are updated,
        /// and the file stops once the position reaches the player's duration. A position near the
        /// end counts a block repeat, and _currentSecondsPlay takes this tick's second last.
        /// </summary>
        private async void updateAllUI(double currentPosition_ms){
            int iRepeatBlock = 0;        
            var currentPositionSeg = (currentPosition_ms / 1000.0);
            var sCurrentPosition = FormatHHMMSSFromSeconds((int)currentPositionSeg);

            if (_modeRepeat == ModeRepeat.BackRepeat){
                iRepeatBlock = 0;
                // checkRepeatBack is started without await, so its result never reaches
                // iRepeatBlock, which stays 0.
                checkRepeatBack((int)currentPositionSeg);
            }else{
                iRepeatBlock = await checkRepeatBlock((int)currentPositionSeg);
                if (iRepeatBlock == 1) {
                    return;
                }
            }

            if(iRepeatBlock==0){
                UpdateUIThread(sCurrentPosition);
            }
            if(_state == StatePlayer.Play)
            {
                var currentMediaDurationSecs = (int)MediaManager.CrossMediaManager.Current.Duration.TotalSeconds;
                // The duration is truncated, e.g. 125.8 s gives 125, so a position of 125.3 s
                // stops the file. _currentSecondsPlay is zeroed first so that stopMp3File saves
                // second 0.
                if (currentPositionSeg >= currentMediaDurationSecs)
                {
                    _currentSecondsPlay = 0;
                    await stopMp3File();

                }
            }

            // isCurrentPlayAtEnd holds from two seconds before LenMP3; checkRepeatBlockEnd then
            // replays the current block or finishes playback.
            if (isCurrentPlayAtEnd((int)currentPositionSeg))
            {
                await checkRepeatBlockEnd();
            }
            // Recorded last. If stopMp3File ran above, it has already saved its own value.
            _currentSecondsPlay = (int)currentPositionSeg;
        }

        /// <summary>
        /// Queues the position label and the slider update. The slider takes _currentSecondsPlay,
        /// which updateAllUI assigns only after this call, so it shows the previous tick's second.
        /// Maximum follows the record's LenMP3 when that value is positive.
        /// </summary>
        private void UpdateUIThread(string sCurrentPosition)
        {
            Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
            Slider sliderMp3 = this.FindByName<Slider>("sliderMp3");
            Device.BeginInvokeOnMainThread(() => {
                ltCurrentPosition.Text = sCurrentPosition;
                sliderMp3.Value = _currentSecondsPlay;
            });

            var mp3Cur = _dataMp3.FindRecentFile(_dataMp3.MostRecentFile.FullName);
            var lenMp3 = mp3Cur.LenMP3;
            if(lenMp3 > 0){
                Device.BeginInvokeOnMainThread(() => {
                    sliderMp3.Maximum = lenMp3;
                });
            }
        }

        /// <summary>
        /// True from LenMP3 minus 2 seconds on, e.g. from second 123 for a 125 s file; false while
        /// no file has been started.
        /// </summary>
        private bool isCurrentPlayAtEnd(int currentSecondsPlay){
            bool bIsCurrentplayAtEnd = false;

            if(_currentMP3 == null){
                return false;
            }

            var lenSecs = _currentMP3.LenMP3;
            lenSecs = lenSecs - 2;

            if(currentSecondsPlay >= lenSecs){
                bIsCurrentplayAtEnd = true;
            }

            return bIsCurrentplayAtEnd;
        }

        /// <summary>
        /// Counts one more play of the current block at the end of the media. When the repeats are
        /// used up it goes back to block 0 and playback stops; otherwise it pauses, waits and plays
        /// the block again.
        /// </summary>
        private async Task<int> checkRepeatBlockEnd(){
            
            int iRepear = 0;

            // Null once _currentBlock has moved past the last block, whose repeats are then done.
            var currentBlock = getBlockByIndex(_currentBlock);
            if (currentBlock == null)
            {
                return iRepear;
            }

            // Reaching RepeatTimes ends playback and leaves block 0 and second 0 as the saved
            // state; below it the block is played again.
            currentBlock.CurrentRepeat++;    
            if(currentBlock.CurrentRepeat >= _blockAudioConfig.RepeatTimes){
                _currentBlock = 0;
                _currentSecondsPlay = 0;
                await stopMp3File();
            }else{
                _currentSecondsPlay = currentBlock.Start;
    
                string sCurrentPosition = FormatHHMMSSFromSeconds(_currentSecondsPlay);
                Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
                Device.BeginInvokeOnMainThread(() => {
                    ltCurrentPosition.Text = sCurrentPosition;
                });
                Slider sliderMp3 = this.FindByName<Slider>("sliderMp3");
                Device.BeginInvokeOnMainThread(() => {
                    sliderMp3.Value = _currentSecondsPlay;
                });

                await MediaManager.CrossMediaManager.Current.Pause();
                // The gap is a blocking three-second Sleep on the calling thread, not _timerWait;
                // the seek and Play follow it directly.
                System.Threading.Thread.Sleep(3000);
                await MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(currentBlock.Start));
                await MediaManager.CrossMediaManager.Current.Play();
                iRepear = 1;
            }


            return iRepear;
        }

        /// <summary>
        /// Runs during back-repeat on each throttled tick. Once the position passes the end of the
        /// span, one pass is counted. At _timesToRepeatBack the mode returns to None; otherwise the
        /// player pauses, seeks to the span start, and _timerWait resumes it after 2 s. Example:
        /// rewinding 10 s at second 100 gives the span [90,100]. With repeatBack 2, second 101
        /// counts pass 1 and jumps to 90, and the next second 101 counts pass 2 and ends the mode.
        /// A target of 0 ends the mode on the first pass.
        /// </summary>
        private async Task<int> checkRepeatBack(int currentPositionSeg){
            int iRepeatBack = 0;
            if(_state != StatePlayer.Play){                
                return iRepeatBack;
            }
            if(MediaManager.CrossMediaManager.Current.State != MediaManager.Player.MediaPlayerState.Playing){
                return iRepeatBack;
            }
            if (currentPositionSeg > _blockEndTimeBack){

                _numberRepeatBacks++;
                if (_numberRepeatBacks >= _timesToRepeatBack){
                    _modeRepeat = ModeRepeat.None;
                    _numberRepeatBacks = 0;
                }else{
                    _currentSecondsPlay = (int)_blockIniTimeBack;

                    string sCurrentPosition = FormatHHMMSSFromSeconds(_currentSecondsPlay);
                    Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
                   
                    Device.BeginInvokeOnMainThread(() => {
                        ltCurrentPosition.Text = sCurrentPosition;
                    });

                    Slider sliderMp3 = this.FindByName<Slider>("sliderMp3");

                    Device.BeginInvokeOnMainThread(() => {
                        sliderMp3.Value = _currentSecondsPlay;
                    });

                    Device.BeginInvokeOnMainThread(() => {
                        sliderMp3.Value = _currentSecondsPlay;
                    });
                    _currentSecondsPlay = (int)_blockIniTimeBack;
                    _dataMp3.CurrentPosition = (int)_blockIniTimeBack;

                    // Seeking keeps position reports ignored until the player reports Playing
                    // again after the timer's Play.
                    _state = StatePlayer.Seeking;
                    _returnToSecondsPlay = (int)_blockIniTimeBack;

                    await MediaManager.CrossMediaManager.Current.Pause();
                    await MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(_blockIniTimeBack));

                    _timerWait.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
                    _timerWait.Start();
                }
            }


            return iRepeatBack;
        }

        /// <summary>
        /// Checks the current block on each throttled tick. When the position reaches the block's
        /// End, one pass is counted. Reaching RepeatTimes moves on to the next block. Otherwise the
        /// player seeks to the block Start and pauses, _timerWait resumes it after 3 s, and 1 is
        /// returned. Example: with 60 s blocks and RepeatTimes 2, at second 60 block 0 counts 1 and
        /// restarts at 0; at 60 again it counts 2 and block 1 becomes current. A RepeatTimes of 1
        /// or less never restarts a block.
        /// </summary>
        private async Task<int> checkRepeatBlock(int currentPositionSecs)
        {
            int iRepearBlock = 0;
            if (_state != StatePlayer.Play){
                return iRepearBlock;
            }
            if(MediaManager.CrossMediaManager.Current.State != MediaManager.Player.MediaPlayerState.Playing){
                return iRepearBlock;
            }

            // getBlockByIndex returns null for an index out of range, e.g. after _currentBlock++
            // on the last block; there is then no block left to repeat.
            BlockAudio currentBlock = getBlockByIndex(_currentBlock);
            if (currentBlock == null)
            {
                return iRepearBlock;
            }
            if (currentBlock.End <= currentPositionSecs)
            {
                currentBlock.CurrentRepeat++;
                if (currentBlock.CurrentRepeat >= _blockAudioConfig.RepeatTimes)
                {
                    // The finished block keeps its count; only moveToIndexBlock or createBlocks
                    // clears the counts.
                    _currentBlock++;
                }
                else
                {
                    _currentSecondsPlay = currentBlock.Start;

                    string sCurrentPosition = FormatHHMMSSFromSeconds(_currentSecondsPlay);
                    Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
                   
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ltCurrentPosition.Text = sCurrentPosition;
                    });
                    Slider sliderMp3 = this.FindByName<Slider>("sliderMp3");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sliderMp3.Value = _currentSecondsPlay;
                    });

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sliderMp3.Value = _currentSecondsPlay;
                    });

                    

                    _currentSecondsPlay = currentBlock.Start;
                    _dataMp3.CurrentPosition = currentBlock.Start;
                    // Seeking, and then the state event from the Pause, keep position reports
                    // ignored until the timer's Play.
                    _state = StatePlayer.Seeking;
                    _returnToSecondsPlay = currentBlock.Start;                    
                    await MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(currentBlock.Start));
                    await MediaManager.CrossMediaManager.Current.Pause();

                    _timerWait.Interval = TimeSpan.FromSeconds(3).TotalMilliseconds;
                    _timerWait.Start();
                    
                    iRepearBlock = 1;
                }
            }



            // Runs on every call that got past the null check. After moving on, it shows the new
            // index beside the finished block's count, e.g. "Current block: 1     2/2".
            Device.BeginInvokeOnMainThread(() =>
            {
                ltCurrentBlock.Text = string.Format("Current block: {0}     {1}/{2}",
                                                      _currentBlock, currentBlock.CurrentRepeat, _blockAudioConfig.RepeatTimes);
            });

            return iRepearBlock;
        }

        /// <summary>
        /// Fires once per repeat, because stopping the timer first prevents a second Elapsed. It
        /// seeks to the repeat start again before Play, and the resulting Playing state event
        /// returns _state to Play.
        /// </summary>
        private async void ON_timerWait_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerWait.Stop();
            _currentSecondsPlay = _returnToSecondsPlay;

            await CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(_currentSecondsPlay));
            await CrossMediaManager.Current.Play();
        }

        /// <summary>
        /// Blocks are half-open, so a boundary second belongs to the later block: with 60 s blocks,
        /// second 60 is in block 1. The result is null outside all blocks. _blocksAudio must
        /// already be built, since foreach over null throws.
        /// </summary>
        private BlockAudio getBlockBySeconds(int currentSeconds){
            BlockAudio result = null;
            foreach(var block in _blocksAudio){
                if(block.Start <= currentSeconds && currentSeconds < block.End){
                    result = block;
                }
            }

            return result;
        }

        /// <summary>
        /// Null for any index outside 0 to Count-1, or before the first createBlocks; callers use
        /// this to detect running past either end.
        /// </summary>
        private BlockAudio getBlockByIndex(int currentBlock){
            BlockAudio result = null;

            if (_blocksAudio != null){
                if(currentBlock < _blocksAudio.Count && currentBlock >= 0){
                    result = _blocksAudio[currentBlock];                
                }
            }
            return result;
        }

        private void MainPage_NotifyCurrentPosition(object sender, EventArgs e){
            Label ltCurrentPosition = this.FindByName<Label>("ltCurrentPositionMp3");
            string s = e.ToString();
            ltCurrentPosition.Text = string.Format("{0} secs", s);
        }

        /// <summary>
        /// Applies the block length and repeat entries. The length is read in the picker's unit,
        /// e.g. 2 in minutes gives 120 s, and a non-numeric or non-positive length is ignored. Any
        /// integer repeat count is accepted. Each accepted value rebuilds the blocks, which clears
        /// repeat counts and resets _currentBlock, so the block under the saved position is looked
        /// up again. The settings reach the file's record in memory only; stopMp3File writes them
        /// to disk.
        /// </summary>
        private void onConfigurationBlock_Completed(object sender, EventArgs e){
            Entry ltBlockLenSecs = this.FindByName<Entry>("blockLenSecs");
            Entry ltRepeatBlock = this.FindByName<Entry>("repeatBlock");
            Entry ltDotDuration = this.FindByName<Entry>("dotDuration");
            string timeUnit = (string)cbBlockTimeUnits.SelectedItem;
            int timeUnitRatio = 0;
            if(timeUnit == "Seconds")
            {
                timeUnitRatio = 1;
            }else{
                timeUnitRatio = 60;
            }
            string lenBlockStr = ltBlockLenSecs.Text;
            int lenBlockNumber = -1;
            
            if(int.TryParse(lenBlockStr, out lenBlockNumber) && lenBlockNumber > 0){
                _blockAudioConfig.LenBlockInSecs = lenBlockNumber * timeUnitRatio;
                createBlocks(_dataMp3.LenMp3);
            }

            string repeatBlockStr = ltRepeatBlock.Text;
            int repeatBlockNumber = -1;
            if(int.TryParse(repeatBlockStr, out repeatBlockNumber)){
                _blockAudioConfig.RepeatTimes = repeatBlockNumber;
                createBlocks(_dataMp3.LenMp3);
            }
            BlockAudio block = getBlockBySeconds(_dataMp3.CurrentPosition);
            if (block != null)
            {
                _currentBlock = block.Index;
                ltCurrentBlock.Text = string.Format("Current block: {0}", _currentBlock);
            }

            var mp3FullNameSelected = Application.Current.Properties["mp3FileSelected"] as string;
            updateConfiguracionInFile(mp3FullNameSelected);
        }

        /// <summary>
        /// Copies the position, the block length, the repeat count and _currentSecondsPlay (as
        /// LastPosition) into the file's recent-list record; a path that is not in the list changes
        /// nothing. Appearing later uses LastPosition as the slider Maximum when it is positive.
        /// </summary>
        private void updateConfiguracionInFile(string mp3FullNameSelected){
        
            Mp3FileInfo currentFile = _dataMp3.FindRecentFile(mp3FullNameSelected);
            if(currentFile != null){
                currentFile.CurrentPosition = _dataMp3.CurrentPosition;
                currentFile.LenBlockInSecs = _blockAudioConfig.LenBlockInSecs;
                currentFile.RepeatTimes = _blockAudioConfig.RepeatTimes;
                currentFile.LastPosition = _currentSecondsPlay;
            }
        }
      
        /// <summary>
        /// Sets the shared position and the page position to posSeconds, clamped at 0, and selects
        /// the block that contains it. It does not seek the player, and the UI is refreshed only
        /// when some block contains the second.
        /// </summary>
        private void moveToAbsolutePositionSecond(int posSeconds)
        {
            _dataMp3.CurrentPosition = posSeconds;
            int newPosition = _dataMp3.CurrentPosition;
            if(newPosition < 0)
            {
                newPosition = 0;            
            }
            _dataMp3.CurrentPosition = newPosition;
            _currentSecondsPlay = _dataMp3.CurrentPosition;

            BlockAudio blockSelected = getBlockBySeconds(_currentSecondsPlay);
            if (blockSelected!=null){
                _currentBlock = blockSelected.Index;
                updateBlockDataUI(_blockAudioConfig);
            }
        }

        /// <summary>
        /// Skips by secondsInc from _currentSecondsPlay, clamped at 0 but not at the end. A
        /// backward skip while playing turns on back-repeat. Any move backwards sets the span from
        /// the new second to the old one, e.g. -10 at second 100 gives [90,100], and -5 at second 3
        /// gives [0,3]. The repeat count comes from the repeatBack entry; unparsable text keeps the
        /// previous count.
        /// </summary>
        private async Task moveToPositionSecond(int secondsInc)
        {
            int newPosition = _currentSecondsPlay + secondsInc;
            if (newPosition < 0 ){
                newPosition = 0;            
            }

            if(secondsInc < 0 && _state == StatePlayer.Play){
                _modeRepeat = ModeRepeat.BackRepeat;
            }

            if (newPosition < _currentSecondsPlay)
            {
                _blockIniTimeBack = newPosition;
                _blockEndTimeBack = _currentSecondsPlay;
                if (Int32.TryParse(repeatBack.Text, out int timesToRepeatBack))
                {
                    _timesToRepeatBack = timesToRepeatBack;
                }
            }

            await MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(newPosition));

            _dataMp3.CurrentPosition = newPosition;
            _currentSecondsPlay = _dataMp3.CurrentPosition;
            BlockAudio blockSelected = getBlockBySeconds(_currentSecondsPlay);
            if (blockSelected != null)
            {
                _currentBlock = blockSelected.Index;
            }
            updateBlockDataUI(_blockAudioConfig);

        }

        /// <summary>
        /// Forward skips. A forward skip during back-repeat leaves the span alone, so landing past
        /// its end counts a pass on the next tick.
        /// </summary>
        private async void forward30secBttn_Clicked(object sender, EventArgs e)
        {
            await moveToPositionSecond(30);
        }

        private async void onMove10ForwardBttn_Clicked(object sender, EventArgs e)
        {
            await moveToPositionSecond(10);
        }
        private async void forward5secBttn_Clicked(object sender, EventArgs e)
        {
            await moveToPositionSecond(5);
        }

        private void onPositionBySlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Backward skips, which start back-repeat when pressed during playback.
        /// </summary>
        private async void back5secBttn_Clicked(object sender, EventArgs e){
            await moveToPositionSecond(-5);
        }

        private async void onMove10BackBttn_Clicked(object sender, EventArgs e)
        {
            await moveToPositionSecond(-10);
        }
        private async void back30secBttn_Clicked(object sender, EventArgs e){
            await moveToPositionSecond(-30);
        }


        /// <summary>
        /// Returns a tick offset: 0 for index 0, SliderTickWidth + 1.5 (3.5) for indexes found in
        /// GetSeries, and SliderTickWidth + 0.5 (2.5) for all others.
        /// </summary>
        double GetOffsetFor(int index)
        {
            if( index == 0)
            {
                return 0;          
            }

            if( GetSeries().Contains(index) )
            {
                return SliderTickWidth + 1.5;
            }
            return SliderTickWidth + .5;

        }

        /// <summary>
        /// Builds 13 values as 2*i plus a fixed correction: 0, 2, 5, 7, 9, 12, 14, 15, 18, 21, 23,
        /// 25, 27. A new array is built on every call.
        /// </summary>
        int[] GetSeries()
        {
            var series = new int[13];
            var diffSeries = new int[] { 0, 0, 1, 1, 1, 2, 2, 1, 2, 3, 3, 3, 3 };
            for( var i = 0; i <= 12; i++ )
            {
                series[i] = 2 * i + diffSeries[i];
            }
            
            return series;
        }

        /// <summary>
        /// Fills view with one small Label per block boundary along the slider. numDivisores is the
        /// integer quotient of the slider Maximum by blockSeconds, and the loop adds numDivisores +
        /// 1 dots, e.g. 600 and 60 give 11. inc is seconds per layout unit of the requested width,
        /// so dot i sits at i * blockSeconds / inc. With WidthRequest 300 and Maximum 600, inc is 2
        /// and the dots are 30 units apart. blockSeconds must be non-zero, because the integer
        /// division throws otherwise.
        /// </summary>
        public void AddTickMarksForSlider(StackLayout view, int blockSeconds)
        {
            var fullWidth = sliderMp3.Bounds.Width;
            int numDivisores = (int)sliderMp3.Maximum / blockSeconds;


            view.BackgroundColor = Color.Yellow;
            view.WidthRequest = sliderMp3.WidthRequest;
            double inc = sliderMp3.Maximum/view.WidthRequest;


            view.Children.Clear();
            double offset = (fullWidth-sliderMp3.WidthRequest) / 2;
            offset = 0;//Offset da barra.
            for (int i = 0; i <= numDivisores; i++)
            {
                Label dot = new Label();
                dot.WidthRequest = SliderTickWidth;
                dot.HeightRequest = SliderTickHeight;
                view.Padding = new Thickness(0,0,0,0);

                var posicion = offset + i * (blockSeconds/inc);
                dot.Margin = new Thickness(posicion, 0, 0, 0);
                dot.BackgroundColor = Color.LightBlue;
                view.Children.Add(dot);
            }
        }

        /// <summary>
        /// Decrements first, so at block 0 the index becomes -1. moveToIndexBlock then seeks to
        /// second 0, and updateBlockDataUI resets _currentBlock to 0.
        /// </summary>
        private void previousBlockBttn_Clicked(object sender, EventArgs e)
        {
            _currentBlock--;
            moveToIndexBlock(_currentBlock);

        }

        /// <summary>
        /// Jumps to the start of a block. All repeat counts are cleared, the target second is
        /// LenBlockInSecs * index, and the seek is not awaited. An index past the last block is
        /// stepped back once. Example: a 125 s file with 60 s blocks has blocks 0 to 2. Pressing
        /// next at block 2 asks for block 3, which is null, so index 2 and second 120 are used, and
        /// updateBlockDataUI sets _currentBlock to 2.
        /// </summary>
        private void moveToIndexBlock(int indexBlock){
            if(indexBlock < 0){
                indexBlock = 0;
            }

            resetBlocksRepeat();


            var blockSelected = getBlockByIndex(indexBlock);
            if (blockSelected == null)
            {
                indexBlock--;
                blockSelected = getBlockByIndex(indexBlock);
            }

            int newPosition = _blockAudioConfig.LenBlockInSecs * indexBlock;
            if(newPosition >= sliderMp3.Maximum){
                indexBlock--;
                blockSelected = getBlockByIndex(indexBlock);
            }

            _dataMp3.CurrentPosition = newPosition;
            _currentSecondsPlay = newPosition;

            MediaManager.CrossMediaManager.Current.SeekTo(TimeSpan.FromSeconds(newPosition));

            updateBlockDataUI(_blockAudioConfig);
        }

        /// <summary>
        /// Lets the block jumped to start its repeats from zero; _blocksAudio must be built.
        /// </summary>
        private void resetBlocksRepeat(){
            foreach(var block in _blocksAudio){
                block.CurrentRepeat = 0;
            }
        }

        /// <summary>
        /// Increments first; moveToIndexBlock steps back when this passes the last block.
        /// </summary>
        private void nextBlockBttn_Clicked(object sender, EventArgs e)
        {
            _currentBlock++;
            moveToIndexBlock(_currentBlock);
        }

        /// <summary>
        /// Converts the stepper's seconds to ms, e.g. 1.5 gives 1500, and stores the value in the
        /// current record, from which Appearing restores it. The subtitle is refreshed at once at
        /// _currentSecondsPlay plus the offset, so the change shows even while paused, when
        /// position reports are ignored.
        /// </summary>
        private void stepperSubtitlesSync_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _miliSecondToSycnSubtitles = (int)(e.NewValue*1000);
            if(_currentMP3 != null){
                _currentMP3.TimeToSync_ms = _miliSecondToSycnSubtitles;
            }
                

            secondSync.Text = e.NewValue.ToString("0.#") + "s";
            if (_currentMP3 != null)
            {
                if (_currentMP3.HasSubtitles)
                {
                    double currentPosition_ms = _currentSecondsPlay*1000 + _miliSecondToSycnSubtitles;
                    updateSubtitles(currentPosition_ms);
                }
            }
        }

        /// <summary>
        /// True only before the exit interstitial has been requested.
        /// </summary>
        public bool CanShowIntersectialAds
        {
            get
            {
                return _counterViewIntersectialAds == 0;
            }
        }
        /// <summary>
        /// Requests the interstitial the same way the first Back press does. Once a request has
        /// been made, it does nothing.
        /// </summary>
        public void ShowIntersectialAds()
        {
            if (_counterViewIntersectialAds == 0){
                setUpInterstitialAd();
                _counterViewIntersectialAds++;
            }

        }

        /// <summary>
        /// The first Back press loads an interstitial ad and keeps the page; closing the ad saves
        /// what is playing and exits the process. Any later Back, e.g. when the ad never loads,
        /// behaves as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_counterViewIntersectialAds == 0){
                setUpInterstitialAd();
                _counterViewIntersectialAds++;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Subscribes both handlers before loading, so an ad that loads at once is still seen, and
        /// the load handler shows the ad as soon as it arrives. The counter checks in both callers
        /// limit this method to a single call.
        /// </summary>
        protected void setUpInterstitialAd()
        {
            CrossMTAdmob.Current.OnInterstitialClosed += Current_OnInterstitialClosed;

            CrossMTAdmob.Current.OnInterstitialLoaded += (s, args) => {
                CrossMTAdmob.Current.ShowInterstitial();
            };
            CrossMTAdmob.Current.LoadInterstitial("<ADMOB_INTERSTITIAL_AD_UNIT_ID>");
        }

        #region Events

        /// <summary>
        /// Closing the interstitial ends the whole application, after saving a started file as Stop
        /// does.
        /// </summary>
        async void Current_OnInterstitialClosed(object sender, EventArgs e)
        {
            _counterViewIntersectialAds++;
            if (_currentMP3 != null)
            {
                // stopMp3File writes the configuration, and awaiting it lets the write finish
                // before Exit ends the process.
                await stopMp3File();
            }
            System.Environment.Exit(0);
        }

        #endregion

        private void cbBlockTimeUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void ON_repeatBack_Completed(object sender, EventArgs e)
        {
           
        }

    }
}
