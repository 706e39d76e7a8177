/*
 * Registers an Android MP3 player with the dependency service; it plays files through the shared
 * CrossMediaManager instance and forwards that player's position and media-item events to
 * subscribers of the Imp3File events. A private state field records play, pause, stop and end, so
 * IsPause and IsEnd answer without asking the player, while IsPlaying and GetCurrentPosition query
 * the player directly. Duration becomes known only after a media-item event fires while a metadata
 * subscriber is attached.
 */
using System;
using System.IO;
using AudioBookPlayer.Kernel.Sound;
using MediaManager;
using MediaManager.Playback;
using MediaManager.Media;
using MediaManager.Queue;

[assembly: Xamarin.Forms.Dependency(typeof(AudioBookPlayer.Droid.Kernel.Sound.Mp3File_Android))]
namespace AudioBookPlayer.Droid.Kernel.Sound
{
    public class Mp3File_Android : Imp3File
    {

        /// <summary>
        /// Holds the last command or player event seen; it stays Empty until the first Play.
        /// </summary>
        private enum StateMedia
        {
            Empty = 0,
            Stop = 1,
            Play = 2,
            Pause = 3,
            End = 4
        }

        private StateMedia _statePlay;
        private bool _InitializaWithFile;

        /// <summary>
        /// Whole seconds; -1 until metadata arrives, and GetDuration returns it as is.
        /// </summary>
        private int _duration;
        private float _speed;
        private event TickHandler NotifyCurrentPosition;
        private event MetaDataHandler NotifyMetadata;

        public Mp3File_Android()
        {
            _statePlay = StateMedia.Empty;
            _duration = -1;
            _speed = 1f;
        }

        private void _mediaPlayer_Completion(object sender, EventArgs e)
        {
            _statePlay = StateMedia.End;
        }

        private void _mediaPlayer_Prepared(object sender, EventArgs e)
        {
            _statePlay = StateMedia.Play;
        }

        /// <summary>
        /// The explicit interface events forward to private events, so the ON_ handlers can raise
        /// them after a null check.
        /// </summary>
        event TickHandler Imp3File.NotifyCurrentPosition
        {
            add
            {
                NotifyCurrentPosition += value;
            }
            remove
            {
                NotifyCurrentPosition -= value;
            }
        }

        event MetaDataHandler Imp3File.NotifyMetadata
        {
            add
            {
                NotifyMetadata += value;
            }
            remove
            {
                NotifyMetadata -= value;
            }
        }

        /// <summary>
        /// A path that does not exist is ignored, and the state and subscriptions stay unchanged.
        /// </summary>
        void Imp3File.Play(string mp3FullNameFile)
        {
            if (File.Exists(mp3FullNameFile))
            {
                _statePlay = StateMedia.Play;
                CrossMediaManager.Current.Play(mp3FullNameFile);
                // Removing each handler before adding it keeps exactly one subscription per
                // handler, however many files are played.
                CrossMediaManager.Current.PositionChanged -= ON_Current_PositionChanged;
                CrossMediaManager.Current.PositionChanged += ON_Current_PositionChanged;
                CrossMediaManager.Current.MediaItemChanged -= ON_Metadata;
                CrossMediaManager.Current.MediaItemChanged += ON_Metadata;
                CrossMediaManager.Current.MediaItemFinished -= _mediaPlayer_Completion;
                CrossMediaManager.Current.MediaItemFinished += _mediaPlayer_Completion;
            }

        }

        private void ON_Metadata(object sender, MediaItemEventArgs e)
        {
            if(NotifyMetadata != null)
            {
                // The duration is stored only when a subscriber exists; it is truncated, so 125.9
                // s is stored as 125, while subscribers receive the unrounded 125.9.
                _duration = (Int32)e.MediaItem.Duration.TotalSeconds;
                NotifyMetadata(sender, e.MediaItem.Duration.TotalSeconds);
            }
        }

        private void ON_Current_PositionChanged(object sender, MediaManager.Playback.PositionChangedEventArgs e)
        {
            if(NotifyCurrentPosition != null)
            {
                // Positions go to subscribers in milliseconds, whereas SeekPosition takes seconds.
                NotifyCurrentPosition(sender, e.Position.TotalMilliseconds);
            }
        }

        Int32 Imp3File.GetCurrentPosition()
        {
            
            return (int)CrossMediaManager.Current.Position.TotalMilliseconds;
        }

        Int32 Imp3File.GetDuration(string name)
        {
            return _duration;

        }

        /// <summary>
        /// Takes seconds, so 90 seeks to 1:30; the return value is always 0.
        /// </summary>
        Int32 Imp3File.SeekPosition(Int32 seconds)
        {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            CrossMediaManager.Current.SeekTo(ts);
            return 0;
        }


        Boolean Imp3File.IsPlaying()
        {
            if(CrossMediaManager.Current.IsPlaying())
            {
                return true;
            }
            return false;

        }

        void Imp3File.Stop()
        {
            _statePlay = StateMedia.Stop;
            CrossMediaManager.Current.Stop();
        }

        void Imp3File.Pause()
        {
            _statePlay = StateMedia.Pause;
            CrossMediaManager.Current.Pause();
        }

        /// <summary>
        /// Resumes the player's current item without a path, and the state is set to Play.
        /// </summary>
        void Imp3File.Play()
        {
            playCurrentFile();
        }

        private void playCurrentFile()
        {
            _statePlay = StateMedia.Play;
            CrossMediaManager.Current.Play();
        }

        Boolean Imp3File.IsPause()
        {
            if (_statePlay == StateMedia.Pause)
            {
                return true;
            }
            return false;
        }

        Boolean Imp3File.IsEnd()
        {
            if (_statePlay == StateMedia.End)
            {
                return true;
            }
            return false;
        }

        Int32 Imp3File.SetSpeed(Single speed)
        {
            _speed = speed;
            return 0;
        }
    }
}
