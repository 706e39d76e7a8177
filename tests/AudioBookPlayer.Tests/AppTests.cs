/*
 * Runs the app end to end and checks the back button, going to sleep, the ad banners and the
 * testing page's player. BackButtonTests takes a fresh Phone per test. AppTests shares one
 * AppInThisProcess fixture, whose constructor runs AndroidDevice.Program.Main once with scripted
 * console input, so later tests use the Application.Current, DependencyService services and
 * CrossMediaManager.Current left behind by that run. The player and the current directory belong
 * to the whole process, so the Pace test puts the directory back in finally.
 */
using System;
using System.IO;
using System.Threading;
using AudioBookPlayer.Kernel.Banners;
using AudioBookPlayer.Kernel.Sound;
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using MediaManager;
using MediaManager.Player;
using Xamarin.Forms;
using Xunit;

namespace AudioBookPlayer.Tests
{
    public class BackButtonTests
    {
        [Fact]
        public void Back_on_the_main_page_ends_the_app_after_an_interstitial_and_saves_what_plays()
        {
            using var phone = new Phone();
            string book = phone.Copy("book.mp3");
            phone.Open(book);
            phone.Send("tap playPauseBttn");
            // Playback must reach two seconds before leaving, so the CurrentPosition:[2-9] check
            // below can tell a saved position from the zero start.
            phone.WaitFor("ltCurrentPositionMp3", shown => Phone.Seconds(shown) >= 2);
            var (output, exitCode) = phone.Exit("back");
            // The interstitial marker must be the last output, so the ad comes as the app ends,
            // and the exit code must still be 0.
            Assert.EndsWith("[interstitial ad shown]", output.TrimEnd());
            Assert.Equal(0, exitCode);
            Assert.Matches("CurrentPosition:[2-9]", phone.Saved(book));
        }
    }

    /// <summary>
    /// The device program run once in this process, its input ending on the select page after a
    /// file was picked there.
    /// </summary>
    public sealed class AppInThisProcess
    {
        public AppInThisProcess()
        {
            DataFolder = Path.Combine(Directory.CreateTempSubdirectory("phone").FullName, "data");
            // A fresh folder for XDG_DATA_HOME keeps each run's stored data apart, and the sleep
            // test expects the selected file's path inside it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            // The input opens the select page and picks a recent file, then ends, so
            // TextScreen.Run sends Sleep while the select page is still shown.
            Console.SetIn(new StringReader("tap currentMp3FileButton\npick lvRecentFiles Example_LEVEL_4_ExamCAE.mp3\n"));
            Console.SetOut(new StringWriter());
            try
            {
                AndroidDevice.Program.Main(new string[0]);
            }
            finally
            {
                // Restoring the console in finally keeps later tests' console usable even when
                // Main throws.
                Console.SetIn(input);
                Console.SetOut(output);
            }
        }

        public string DataFolder { get; }
    }

    public class AppTests : IClassFixture<AppInThisProcess>
    {
        readonly AppInThisProcess _app;

        public AppTests(AppInThisProcess app) => _app = app;

        [Fact]
        public void Going_to_sleep_stores_the_main_page_file()
        {
            // The pick on the select page was never taken back to the main page, so sleep stores
            // the main page's own file, not the picked one.
            Assert.Equal(Path.Combine(_app.DataFolder, "Japanese_MikuRealJapanese.mp3"), Application.Current.Properties["mp3FileSelected"]);
        }

        [Fact]
        public void Back_leaves_as_usual_when_the_interstitial_never_loads()
        {
            var main = (MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
            CrossMTAdmob.Current.Offline = true;
            // With the ads offline, the page still takes the first press, and the second returns
            // false, which TextScreen.Run treats as leaving the app.
            Assert.True(main.SendBackButtonPressed());
            Assert.False(main.SendBackButtonPressed());
        }

        [Fact]
        public void The_banners_have_their_ad_view()
        {
            var main = (MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Assert.False(string.IsNullOrEmpty(main.FindByName<MTAdView>("myAds").AdsId));
            Assert.NotNull(new BannerAdPage().FindByName<MTAdView>("myAds"));
        }

        [Fact]
        public void The_testing_page_plays_Pace_mp3_through_the_shared_player()
        {
            string withPace = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Phone.Data("book.mp3"), Path.Combine(withPace, "Pace.mp3"));
            string before = Directory.GetCurrentDirectory();
            Imp3File mp3 = DependencyService.Get<Imp3File>();
            var reported = new ManualResetEventSlim();
            mp3.NotifyMetadata += (sender, length) => reported.Set();
            var open = new TestingPage().FindByName<Button>("bttnLoadMp3");
            try
            {
                // An empty current directory holds no Pace.mp3, so the first click must not start
                // playback.
                Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
                open.SendClicked();
                Assert.False(mp3.IsPlaying());

                Directory.SetCurrentDirectory(withPace);
                open.SendClicked();
                Assert.True(mp3.IsPlaying());
                Assert.True(reported.Wait(2000));
                Assert.Equal(12, mp3.GetDuration("Pace.mp3"));
                mp3.Pause();
                Assert.True(mp3.IsPause());
                Assert.Equal(MediaPlayerState.Paused, CrossMediaManager.Current.State);
                mp3.SeekPosition(5);
                // A seek while paused resets the stub's clock without starting it, so Position is
                // exactly 5 s.
                Assert.Equal(5, CrossMediaManager.Current.Position.TotalSeconds);

                open.SendClicked();
                Assert.False(mp3.IsPause());
                mp3.SeekPosition(11);
                Assert.False(mp3.IsEnd());
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // The seek to 11 leaves one second of the 12-second file, and ticks come every
                // half second, so 5 s is ample time to see the end.
                while (!mp3.IsEnd() && clock.Elapsed.TotalSeconds < 5)
                {
                    Thread.Sleep(100);
                }
                Assert.True(mp3.IsEnd());
                mp3.Stop();
                Assert.False(mp3.IsPause());
                Assert.Equal(MediaPlayerState.Stopped, CrossMediaManager.Current.State);
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }
    }
}
