// Stand-in for the MediaManager plug-in's media items: the length is read from the file with TagLibSharp.
using System;
using System.Threading.Tasks;
using MediaManager.Library;

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        TimeSpan Duration { get; }
    }

    public class MediaItem : IMediaItem
    {
        public MediaItem(TimeSpan duration) => Duration = duration;

        public TimeSpan Duration { get; }
    }
}

namespace MediaManager.Media
{
    public interface IMediaExtractor
    {
        Task<IMediaItem> CreateMediaItem(string url);
    }

    public class MediaExtractor : IMediaExtractor
    {
        /// <summary>A file that cannot be read has no length.</summary>
        public Task<IMediaItem> CreateMediaItem(string url)
        {
            TimeSpan duration = TimeSpan.Zero;
            try
            {
                using (var file = TagLib.File.Create(url))
                {
                    duration = file.Properties.Duration;
                }
            }
            catch (Exception)
            {
            }
            return Task.FromResult<IMediaItem>(new MediaItem(duration));
        }
    }

    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(IMediaItem mediaItem) => MediaItem = mediaItem;

        public IMediaItem MediaItem { get; }
    }
}
