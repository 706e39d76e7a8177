/*
 * Contract for an MP3 player covering playback, pausing, stopping, seeking, speed and state
 * queries, plus events that push the current position and metadata length to subscribers.
 */
namespace AudioBookPlayer.Kernel.Sound
{
    public interface Imp3File
    {
        void Play(string sMp3file);
        void Play();
        void Pause();
        void Stop();
        int GetCurrentPosition();
        int GetDuration(string name);
        int SeekPosition(int seconds);
        int SetSpeed(float speed);
        bool IsPlaying();
        bool IsPause();
        bool IsEnd();
        event TickHandler NotifyCurrentPosition; //通知現在位置
        event MetaDataHandler NotifyMetadata;  //通知再生時間
    }
    /// <summary>
    /// Both delegates pass the position or length as a double.
    /// </summary>
    public delegate void TickHandler(object obj, double currentposition);
    public delegate void MetaDataHandler(object obj, double len);
}
