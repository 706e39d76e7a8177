// Stand-in for the MediaManager plug-in: the phone's audio player. No sound is made; a clock of its
// own moves the position in real time while it plays and reports it about every half second.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Player;
using MediaManager.Queue;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation
    {
        readonly object _lock = new object();
        readonly Stopwatch _clock = new Stopwatch();
        TimeSpan _startPosition;
        bool _itemChanged;
        Thread _ticker;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<MediaItemEventArgs> MediaItemChanged;
        public event EventHandler<MediaItemEventArgs> MediaItemFinished;

        public IMediaExtractor Extractor { get; } = new MediaExtractor();
        public MediaQueue Queue { get; } = new MediaQueue();
        public MediaPlayerState State { get; private set; } = MediaPlayerState.Stopped;
        public TimeSpan Duration => Queue.Current?.Duration ?? TimeSpan.Zero;

        public TimeSpan Position
        {
            get { lock (_lock) return _startPosition + _clock.Elapsed; }
        }

        /// <summary>
        /// Init does nothing here, while the plug-in's own Init sets up its player for the
        /// platform.
        /// </summary>
        public void Init()
        {
        }

        public bool IsPlaying() => State == MediaPlayerState.Playing;

        public async Task<IMediaItem> Play(string uri)
        {
            IMediaItem item = await Extractor.CreateMediaItem(uri);
            lock (_lock)
            {
                Queue.Current = item;
                _itemChanged = true;
            }
            await set(TimeSpan.Zero, MediaPlayerState.Playing);
            return Queue.Current;
        }

        public Task Play() => set(Position, MediaPlayerState.Playing);

        public Task Pause() => set(Position, MediaPlayerState.Paused);

        public Task Stop() => set(TimeSpan.Zero, MediaPlayerState.Stopped);

        public Task SeekTo(TimeSpan position) => set(position, State);

        // Commands and reports are taken one at a time, in order, as on the phone's main thread.
        Task set(TimeSpan position, MediaPlayerState state)
        {
            lock (_lock)
            {
                _startPosition = position;
                _clock.Reset();
                if (state == MediaPlayerState.Playing)
                {
                    _clock.Start();
                }
                State = state;
                if (_ticker == null)
                {
                    _ticker = new Thread(tick) { IsBackground = true };
                    _ticker.Start();
                }
                StateChanged?.Invoke(this, new StateChangedEventArgs(state));
            }
            return Task.CompletedTask;
        }

        // Reports the item it started, then the position; at the end, that the item finished, before
        // the last position. A handler that blocks holds back the next report and the next command.
        void tick()
        {
            while (true)
            {
                Thread.Sleep(500);
                lock (_lock)
                {
                    if (_itemChanged)
                    {
                        _itemChanged = false;
                        MediaItemChanged?.Invoke(this, new MediaItemEventArgs(Queue.Current));
                    }
                    if (State != MediaPlayerState.Playing)
                    {
                        continue;
                    }
                    TimeSpan position = Position;
                    if (position < Duration)
                    {
                        PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
                        continue;
                    }
                    MediaItemFinished?.Invoke(this, new MediaItemEventArgs(Queue.Current));
                    PositionChanged?.Invoke(this, new PositionChangedEventArgs(Duration));
                    if (State == MediaPlayerState.Playing && Position >= Duration)
                    {
                        set(Duration, MediaPlayerState.Stopped);
                    }
                }
            }
        }
    }
}

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Playing,
        Paused
    }
}

namespace MediaManager.Playback
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan position) => Position = position;

        public TimeSpan Position { get; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(MediaPlayerState state) => State = state;

        public MediaPlayerState State { get; }
    }
}

namespace MediaManager.Queue
{
    /// <summary>Holds the item the player has loaded.</summary>
    public class MediaQueue
    {
        public IMediaItem Current { get; set; }
    }
}
