/*
 * Checks a first start on a new Home: the example books and their subtitle files are installed
 * into DataFolder, the last installed example becomes the current file with its subtitles offered,
 * and the recent list holds the four examples.
 */
using System.IO;
using Xunit;

namespace AudioBookPlayer.Tests
{
    public class StartTests
    {
        [Fact]
        public void First_start_installs_the_examples_and_shows_the_last_one()
        {
            using var phone = new Phone();

            Assert.Equal("[Japanese_MikuRealJapanese.mp3]", phone["currentMp3FileButton"]);
            Assert.Equal("Activate subtitles from:Japanese_MikuRealJapanese.srt", phone["subtitles"]);
            foreach (string name in new[] { "ExampleLEVEL2TheYoungKingoftheBlackIslands", "Example_LEVEL_4_ExamCAE", "Japanese_MikuRealJapanese" })
            {
                Assert.True(File.Exists(Path.Combine(phone.DataFolder, name + ".mp3")));
                Assert.True(File.Exists(Path.Combine(phone.DataFolder, name + ".srt")));
            }
            Assert.True(File.Exists(Path.Combine(phone.DataFolder, "TED_Talks_JamesWebbSpaceTelescope.mp4")));

            phone.Send("tap currentMp3FileButton");
            // The list is ordered newest first, so the current file leads.
            Assert.Equal("Japanese_MikuRealJapanese.mp3 | TED_Talks_JamesWebbSpaceTelescope.mp4 | Example_LEVEL_4_ExamCAE.mp3 | ExampleLEVEL2TheYoungKingoftheBlackIslands.mp3",
                phone["lvRecentFiles"]);

            // Leaving the list without picking keeps the current file.
            phone.Send("back");
            Assert.Equal("[Japanese_MikuRealJapanese.mp3]", phone["currentMp3FileButton"]);
        }
    }
}
