/*
 * Checks how a file is chosen and what comes with it: the select page's recent list and the
 * settings each file keeps, the file picker, turning picked URIs into paths, and subtitles from a
 * .srt file beside the mp3, which follow playback and shift with the sync stepper. Most tests
 * drive Phone by the views' StyleId and read what each view shows. Two call Directory_Android and
 * Mp3FileInfo directly. The expected times rest on the book.mp3 and book.srt test data, and the
 * mp3 plays for 12 seconds.
 */
using System.IO;
using AudioBookPlayer.Droid;
using AudioBookPlayer.Droid.Kernel.IO;
using AudioBookPlayer.Kernel;
using AudioBookPlayer.Kernel.IO;
using Xunit;

namespace AudioBookPlayer.Tests
{
    /// <summary>Choosing a file on SelectFilePage and showing its subtitles.</summary>
    public class FileTests
    {
        [Fact]
        public void A_recent_file_picked_on_the_select_page_comes_back_with_its_settings()
        {
            string folder = Phone.NewHome();
            string book = Path.Combine(folder, "book.mp3"), other = Path.Combine(folder, "other.mp3");
            File.Copy(Phone.Data("book.mp3"), book);
            File.Copy(Phone.Data("book.mp3"), other);
            File.Copy(Phone.Data("book.srt"), Path.Combine(folder, "book.srt"));
            Phone.Settings(folder, other, Phone.Record(book, 3, 4, 20, 0, 30), Phone.Record(other, 120, 2, 0, 1));
            using var phone = new Phone(folder);
            Assert.Equal("[other.mp3]", phone["currentMp3FileButton"]);
            phone.Send("tap playPauseBttn");
            phone.Send("tap stopBttn");

            phone.Send("tap currentMp3FileButton");
            // The list puts the current file first, other.mp3, then the rest of the stored
            // records.
            Assert.Equal("other.mp3 | book.mp3", phone["lvRecentFiles"]);
            phone.Send("pick lvRecentFiles book.mp3");
            Assert.Equal("book.mp3", phone["ltFileSelected"]);

            phone.Send("back");
            Assert.Equal("[book.mp3]", phone["currentMp3FileButton"]);
            Assert.Equal("00:20", phone["ltCurrentPositionMp3"]);
            // The stored block length is 3 seconds, so position 20 falls in block 6 (20 / 3 =
            // 6.67, rounded down).
            Assert.StartsWith("Current block: 6 ", phone["ltCurrentBlock"]);
            Assert.Equal("<3>", phone["blockLenSecs"]);
            Assert.StartsWith("Seconds ", phone["cbBlockTimeUnits"]);
            Assert.Equal("<4>", phone["repeatBlock"]);
            Assert.Equal("Activate subtitles from:book.srt", phone["subtitles"]);
        }

        [Fact]
        public void The_select_page_leaves_out_the_placeholder_of_no_file()
        {
            string folder = Phone.NewHome();
            // The current file does not exist, so the main page shows its placeholder text, and
            // the select page must not list that text. /music/book.mp3 is listed even though it
            // does not exist either.
            Phone.Settings(folder, "/nowhere/lost.mp3", Phone.Record("/music/book.mp3", 60, 2, 0, 1));
            using var phone = new Phone(folder);
            Assert.Equal("[Select you own file(.MP3)]", phone["currentMp3FileButton"]);

            phone.Send("tap currentMp3FileButton");
            Assert.Equal("book.mp3", phone["lvRecentFiles"]);
        }

        [Fact]
        public void Another_file_from_the_picker_is_loaded_from_the_start_and_a_cancel_keeps_the_selection()
        {
            using var phone = new Phone();
            string book = phone.Copy("book.mp3");
            phone.Open("file://" + book);
            Assert.Equal("[book.mp3]", phone["currentMp3FileButton"]);
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            phone.Send("tap playPauseBttn");
            Assert.Equal("00:12", phone["endPositionMp3"]);
            phone.Send("tap stopBttn");

            phone.Send("tap currentMp3FileButton");
            // Cancelling the picker leaves ltFileSelected at its dots, and after back the main
            // page is still on book.mp3.
            phone.Send("tap More files...", "");
            Assert.Equal(".....", phone["ltFileSelected"]);
            phone.Send("back");
            Assert.Equal("[book.mp3]", phone["currentMp3FileButton"]);
        }

        [Fact]
        public void The_picked_uri_becomes_a_real_path()
        {
            // MainActivity.OnCreate is never run here, so aActivity is set by hand for
            // Directory_Android to use.
            Directory_Android.aActivity = new MainActivity();
            IDirectory directory = new Directory_Android();

            Assert.Equal("/music/book.mp3", directory.getRealFullPathNameFromURI("/music/book.mp3"));
            Assert.Equal("/music/book.mp3", directory.getRealFullPathNameFromURI("file:///music/book.mp3"));
            Assert.Equal(Android.OS.Environment.ExternalStorageDirectory + "/Audio/x.mp3",
                directory.getRealFullPathNameFromURI("content://com.android.externalstorage.documents/document/primary:Audio/x.mp3"));
            Assert.Equal("/storage/1A2B-3C4D/Audio/x.mp3",
                directory.getRealFullPathNameFromURI("content://com.android.externalstorage.documents/document/1A2B-3C4D:Audio/x.mp3"));
            Assert.Equal("/music/book.mp3",
                directory.getRealFullPathNameFromURI("content://com.android.providers.downloads.documents/document/raw%3A%2Fmusic%2Fbook.mp3"));
            // The stub resolver's Query gives null for any URI, and the expected result is then
            // the URI's own path.
            Assert.Equal("/files/x.mp3", directory.getRealFullPathNameFromURI("content://com.example.provider/files/x.mp3"));
        }

        [Fact]
        public void Subtitles_beside_the_file_follow_the_playback()
        {
            using var phone = new Phone();
            phone.Copy("book.srt");
            phone.Open(phone.Copy("book.mp3"));
            Assert.Equal("Activate subtitles", phone["subtitles"]);
            phone.Send("tap playPauseBttn");
            phone.WaitFor("subtitles", shown => shown == "First cue");
            phone.WaitFor("subtitles", shown => shown == "Second cue / two lines");
            phone.Send("tap stopBttn");

            phone.Open(phone.Copy("book.mp3", "nosub.mp3"));
            // A file with no .srt beside it shows the no-subtitles text instead of the prompt.
            Assert.Equal("No found subtitles", phone["subtitles"]);
        }

        [Fact]
        public void A_cue_is_found_from_its_start_up_to_its_end_and_not_in_a_gap_or_an_overlap()
        {
            var file = new Mp3FileInfo { FullName = Phone.Data("book.mp3") };
            file.LoadSubtitles();

            Assert.True(file.HasSubtitles);
            // Times are in seconds: 1.0 and 2.9 both fall inside the first cue, and 3.0 already
            // finds the second.
            Assert.Equal("First cue", file.GetSubtitleItemFromSecond(1.0).Lines[0]);
            Assert.Equal("First cue", file.GetSubtitleItemFromSecond(2.9).Lines[0]);
            Assert.Equal(new[] { "Second cue", "two lines" }, file.GetSubtitleItemFromSecond(3.0).Lines);
            // At 8.0 and at 10.5 seconds no single cue is found, so the result is null.
            Assert.Null(file.GetSubtitleItemFromSecond(8.0));
            Assert.Equal("Fourth cue", file.GetSubtitleItemFromSecond(9.7).Lines[0]);
            Assert.Null(file.GetSubtitleItemFromSecond(10.5));
        }

        [Fact]
        public void The_sync_stepper_moves_the_cue_time_by_half_seconds_and_is_saved()
        {
            using var phone = new Phone();
            phone.Copy("book.srt");
            string book = phone.Copy("book.mp3");
            phone.Open(book);
            phone.Send("tap playPauseBttn");
            phone.Send("tap playPauseBttn");
            phone.Send("tap forward5secBttn");

            phone.Send("step steeperSubtitlesSync 0.5");
            Assert.Equal("0.5s", phone["secondSync"]);
            // At this position half a second of sync moves the lookup from Second cue to Third
            // cue, and going back to 0 finds Second cue again.
            Assert.Equal("Third cue", phone["subtitles"]);
            phone.Send("step steeperSubtitlesSync 0");
            Assert.Equal("Second cue / two lines", phone["subtitles"]);

            phone.Send("step steeperSubtitlesSync 0.5");
            phone.Send("tap stopBttn");
            // The stepper's 0.5 s is stored in milliseconds, 0.5 × 1000 = 500.
            Assert.Contains("TimeToSync_ms:500", phone.Saved(book));

            // Coming back with the sync the stepper already shows still gives it in seconds.
            phone.Open(phone.Copy("book.mp3", "other.mp3"));
            phone.Send("tap playPauseBttn");
            phone.Send("tap playPauseBttn");
            phone.Send("step steeperSubtitlesSync 0.5");
            phone.Send("tap currentMp3FileButton");
            phone.Send("pick lvRecentFiles book.mp3");
            phone.Send("back");
            // The stepper already showed 0.5 on other.mp3, so loading book.mp3's 500 ms leaves its
            // value unchanged, and the label must still read 0.5s.
            Assert.Equal("0.5s", phone["secondSync"]);
        }
    }
}
