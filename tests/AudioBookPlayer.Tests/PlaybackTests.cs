/*
 * Drives MainPage playback through a Phone that takes text commands such as tap, pick, type, step
 * and back, and reads each named control's shown text through its indexer. Each test makes its own
 * Phone, opens a copy of book.mp3, which the end label shows as 12 seconds long, and checks the
 * screen and the settings text that Saved returns for a path. Timed checks wait on real playback
 * with WaitFor and Stopwatch, so they depend on wall-clock time. Saved settings are read back by
 * starting a second Phone on the first one's Home folder.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace AudioBookPlayer.Tests
{
    /// <summary>Playback, blocks, repeats and saved settings on MainPage, driven through the screen.</summary>
    public class PlaybackTests
    {
        /// <summary>
        /// Shown text of playPauseBttn when it offers play, that is while stopped or paused.
        /// </summary>
        const string Play = "[twotone_play_circle_outline_24.xml]";
        /// <summary>
        /// Shown text of playPauseBttn while playing.
        /// </summary>
        const string Pause = "[twotone_pause_circle_outline_24.xml]";

        /// <summary>
        /// Position label as a number of seconds, the unit the saved CurrentPosition uses, which
        /// lets the stop check compare the two.
        /// </summary>
        static int position(Phone phone) => Phone.Seconds(phone["ltCurrentPositionMp3"]);

        [Fact]
        public void Play_pause_resume_and_stop_saves_the_position()
        {
            using var phone = new Phone();
            phone.Open(phone.Copy("book.mp3"));

            phone.Send("tap playPauseBttn");
            Assert.Equal(Pause, phone["playPauseBttn"]);
            // Both the end label and the slider maximum give the media length of 12 seconds.
            Assert.Equal("00:12", phone["endPositionMp3"]);
            Assert.EndsWith("/12", phone["sliderMp3"]);
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 2);

            phone.Send("tap playPauseBttn");
            Assert.Equal(Play, phone["playPauseBttn"]);
            // While paused, the position read here must still be the same after 1.5 seconds.
            int held = position(phone);
            Thread.Sleep(1500);
            phone.Send("");
            Assert.Equal(held, position(phone));

            phone.Send("tap playPauseBttn");
            Assert.Equal(Pause, phone["playPauseBttn"]);
            // Resuming goes on from the held position instead of starting again.
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) > held);

            phone.Send("tap stopBttn");
            Assert.Equal(Play, phone["playPauseBttn"]);
            // Stopping writes the shown position, in seconds, into the saved record for the file's
            // path.
            Assert.Contains($"CurrentPosition:{position(phone)}", phone.Saved(Path.Combine(phone.Home, "book.mp3")));
        }

        [Fact]
        public void Skips_move_the_position_never_below_zero_and_the_block_follows()
        {
            using var phone = new Phone();
            phone.Open(phone.Copy("book.mp3"));
            phone.Send("pick cbBlockTimeUnits Seconds");
            phone.Send("type blockLenSecs 4");

            // With 4-second blocks, 10 s lies in block 2 (10 / 4 = 2.5, rounded down) and 5 s in
            // block 1.
            phone.Send("tap forward10secBttn");
            Assert.Equal("00:10", phone["ltCurrentPositionMp3"]);
            Assert.StartsWith("Current block: 2 ", phone["ltCurrentBlock"]);
            phone.Send("tap back5secBttn");
            Assert.Equal("00:05", phone["ltCurrentPositionMp3"]);
            Assert.StartsWith("Current block: 1 ", phone["ltCurrentBlock"]);
            // Going back 30 s from 5 s stops at 00:00 instead of going below zero, and block 0
            // follows.
            phone.Send("tap back30secBttn");
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            Assert.StartsWith("Current block: 0 ", phone["ltCurrentBlock"]);
            phone.Send("tap forward5secBttn");
            Assert.Equal("00:05", phone["ltCurrentPositionMp3"]);
            phone.Send("tap back10secBttn");
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            // Skipping forward is not held at the 12 s end; the label shows 00:30.
            phone.Send("tap forward30secBttn");
            Assert.Equal("00:30", phone["ltCurrentPositionMp3"]);

            // Played from past the last block.
            phone.Send("tap playPauseBttn");
            Assert.Equal("00:12", phone["endPositionMp3"]);
        }

        [Fact]
        public void Previous_and_next_block_go_to_the_block_start_and_restart_the_repeats()
        {
            using var phone = new Phone();
            phone.Open(phone.Copy("book.mp3"));
            phone.Send("pick cbBlockTimeUnits Seconds");
            phone.Send("type blockLenSecs 2");
            phone.Send("type repeatBlock 3");
            phone.Send("tap playPauseBttn");
            // The block label reads "Current block: N     k/R", k being the pass now playing out
            // of R repeats.
            phone.WaitFor("ltCurrentBlock", shown => shown == "Current block: 0     1/3");

            // Next block jumps to the start of block 1 (2 s with 2-second blocks) and sets the
            // pass count back to 0.
            phone.Send("tap nextBlockBttn");
            Assert.Equal("00:02", phone["ltCurrentPositionMp3"]);
            Assert.Equal("Current block: 1     0/3", phone["ltCurrentBlock"]);
            phone.Send("tap previousBlockBttn");
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            Assert.Equal("Current block: 0     0/3", phone["ltCurrentBlock"]);
        }

        [Fact]
        public void Block_settings_are_taken_on_completed_and_kept_for_the_file()
        {
            using var phone = new Phone();
            string book = phone.Copy("book.mp3");
            phone.Open(book);
            phone.Send("pick cbBlockTimeUnits Seconds");
            phone.Send("type blockLenSecs 4");
            phone.Send("type repeatBlock 3");
            phone.Send("tap forward5secBttn");
            Assert.StartsWith("Current block: 1 ", phone["ltCurrentBlock"]);

            // Each invalid length (not a number, zero, negative) leaves block 1 shown without its
            // pass count.
            phone.Send("type blockLenSecs abc");
            Assert.Equal("Current block: 1", phone["ltCurrentBlock"]);
            phone.Send("type blockLenSecs 0");
            Assert.Equal("Current block: 1", phone["ltCurrentBlock"]);
            phone.Send("type blockLenSecs -2");
            Assert.Equal("Current block: 1", phone["ltCurrentBlock"]);

            // One minute is a 60-second block, so position 5 s falls in block 0, and 60 is what
            // gets saved.
            phone.Send("pick cbBlockTimeUnits Minutes");
            phone.Send("type blockLenSecs 1");
            Assert.Equal("Current block: 0", phone["ltCurrentBlock"]);

            phone.Send("tap stopBttn");
            string saved = phone.Saved(book);
            Assert.Contains("LenBlockInSecs:60", saved);
            Assert.Contains("RepeatTimes:3", saved);
        }

        [Fact]
        public void Blocks_repeat_with_a_pause_and_playback_stops_at_the_end()
        {
            using var phone = new Phone();
            string book = phone.Copy("book.mp3");
            phone.Open(book);
            phone.Send("pick cbBlockTimeUnits Seconds");
            phone.Send("type blockLenSecs 2");
            phone.Send("type repeatBlock 2");
            phone.Send("tap playPauseBttn");

            phone.WaitFor("ltCurrentBlock", shown => shown == "Current block: 0     1/2");
            var clock = Stopwatch.StartNew();
            // Block 0 ends after 2 s, yet the position still shows 00:00 two seconds later:
            // playback waits at the block start before the second pass.
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            Thread.Sleep(2000);
            phone.Send("");
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            phone.WaitFor("ltCurrentBlock", shown => shown.StartsWith("Current block: 1 "));
            // Reaching block 1 after more than 4 seconds means block 0 was played through twice.
            Assert.True(clock.Elapsed.TotalSeconds > 4, "block 1 started before block 0 was played again");

            phone.Send("tap stopBttn");
            // Back to 00:00, then forward to 10 s, the start of the last 2-second block (10 to 12
            // s).
            phone.Send("tap back30secBttn");
            phone.Send("tap forward10secBttn");
            phone.Send("tap playPauseBttn");
            clock.Restart();
            phone.WaitFor("playPauseBttn", shown => shown == Play);
            // More than 3 seconds before play shows again means the last block was played twice
            // before playback stopped at the end.
            Assert.True(clock.Elapsed.TotalSeconds > 3, "the last block was not played again");
            // Reaching the end saves the position as 0.
            Assert.Contains("CurrentPosition:0", phone.Saved(book));

            // One block ending at the end of the media, played once up to it.
            phone.Send("type blockLenSecs 12");
            phone.Send("type repeatBlock 1");
            phone.Send("tap playPauseBttn");
            // Skipping 30 s passes the 12 s end, so WaitFor only needs playback to stop.
            phone.Send("tap forward30secBttn");
            phone.WaitFor("playPauseBttn", shown => shown == Play);
        }

        [Fact]
        public void A_skip_back_while_playing_replays_the_passage_then_play_goes_on()
        {
            using var phone = new Phone();
            phone.Open(phone.Copy("book.mp3"));
            // repeatBack is set to 2 before playback starts.
            phone.Send("type repeatBack 2");
            phone.Send("tap playPauseBttn");
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 2);

            // Going back 5 s from at least 2 s stops at 00:00.
            phone.Send("tap back5secBttn");
            Assert.Equal("00:00", phone["ltCurrentPositionMp3"]);
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 3);
            var clock = Stopwatch.StartNew();
            phone.WaitFor("ltCurrentPositionMp3", shown => shown == "00:00", 5);
            // Once play reached 3 s it returns to 00:00 again, and only after more than 2 seconds.
            Assert.True(clock.Elapsed.TotalSeconds > 2, "the passage was played again without a pause");
            // After that replay, playback goes on past 5 s.
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 5, 9);
        }

        [Fact]
        public void A_new_start_reads_back_the_saved_settings()
        {
            // Declared outside the using block so the values outlive the first Phone.
            string home;
            int saved;
            using (var phone = new Phone())
            {
                home = phone.Home;
                phone.Open(phone.Copy("book.mp3"));
                phone.Send("pick cbBlockTimeUnits Seconds");
                phone.Send("type blockLenSecs 3");
                phone.Send("type repeatBlock 4");
                phone.Send("tap playPauseBttn");
                // The subtitle sync step of 1.5 must come back as "1.5s" after the new start.
                phone.Send("step steeperSubtitlesSync 1.5");
                phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 2);
                phone.Send("tap stopBttn");
                saved = position(phone);
                // The first Phone has to exit with code 0 before a second one starts on the same
                // Home.
                Assert.Equal(0, phone.Exit().exitCode);
            }

            using var again = new Phone(home);
            Assert.Equal("[book.mp3]", again["currentMp3FileButton"]);
            Assert.Equal(saved, position(again));
            // Entry values are shown in angle brackets.
            Assert.Equal("<3>", again["blockLenSecs"]);
            Assert.StartsWith("Seconds ", again["cbBlockTimeUnits"]);
            Assert.Equal("<4>", again["repeatBlock"]);
            Assert.Equal("1.5s", again["secondSync"]);
        }

        [Fact]
        public void Reading_the_settings_bounds_the_repeats_and_the_position_and_defaults_the_unit()
        {
            // The settings are written before any Phone starts on this folder.
            string home = Phone.NewHome();
            string first = Path.Combine(home, "first.mp3"), second = Path.Combine(home, "second.mp3");
            // The assertions read the Record numbers as block length in seconds, repeats, position
            // and unit: 120 shows as 2 Minutes, repeats -3 as 1 and 500 as 100, position 50 as
            // 00:00 while 5 stays 00:05.
            Phone.Settings(home, first, Phone.Record(first, 120, -3, 50, null), Phone.Record(second, 3, 500, 5, 0));
            using var started = new Phone(home);

            Assert.Equal("[first.mp3]", started["currentMp3FileButton"]);
            Assert.Equal("<1>", started["repeatBlock"]);
            Assert.Equal("00:00", started["ltCurrentPositionMp3"]);
            // With no unit given, Minutes is used.
            Assert.StartsWith("Minutes ", started["cbBlockTimeUnits"]);
            Assert.Equal("<2>", started["blockLenSecs"]);

            started.Send("tap currentMp3FileButton");
            started.Send("pick lvRecentFiles second.mp3");
            started.Send("back");
            // Picking second.mp3 from the recent list loads its record, and 500 repeats are held
            // to 100.
            Assert.Equal("<100>", started["repeatBlock"]);
            Assert.Equal("00:05", started["ltCurrentPositionMp3"]);
        }

        [Fact]
        public void Recent_files_keep_five_drop_the_oldest_and_hold_a_path_once()
        {
            using var phone = new Phone();
            string book = phone.Copy("book.mp3");
            phone.Open(book);
            // Copy with a second name adds other.mp3, a sixth entry, so the oldest example,
            // ExampleLEVEL2TheYoungKingoftheBlackIslands.mp3, drops out.
            phone.Open(phone.Copy("book.mp3", "other.mp3"));
            // Opening book.mp3 again does not add a second entry for the same path.
            phone.Open(book);
            phone.Send("tap currentMp3FileButton");
            const string recent = "other.mp3 | book.mp3 | Japanese_MikuRealJapanese.mp3 | TED_Talks_JamesWebbSpaceTelescope.mp4 | Example_LEVEL_4_ExamCAE.mp3";
            Assert.Equal(recent, phone["lvRecentFiles"]);
            phone.Send("back");

            Directory.CreateDirectory(Path.Combine(phone.Home, "copy"));
            // Another path with the same file name is a separate entry, so book.mp3 shows twice
            // and Example_LEVEL_4_ExamCAE.mp3 drops out.
            phone.Open(phone.Copy("book.mp3", Path.Combine("copy", "book.mp3")));
            phone.Send("tap playPauseBttn");
            Assert.Equal("00:12", phone["endPositionMp3"]);
            phone.Send("tap stopBttn");
            phone.Send("tap currentMp3FileButton");
            Assert.Equal("book.mp3 | other.mp3 | book.mp3 | Japanese_MikuRealJapanese.mp3 | TED_Talks_JamesWebbSpaceTelescope.mp4", phone["lvRecentFiles"]);
        }
    }
}
