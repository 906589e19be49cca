/*
 * Drives a fresh MainViewModel through its commands and checks the list that results. xUnit builds
 * one instance per test, so each test gets its own list. The tests wait with Store.Until wherever
 * items load or expand on background tasks. The store folder is shared by all tests and laid out
 * once.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using YourTube.Downloader;

namespace YourTube.Tests
{
    public class MainViewModelTests
    {
        private readonly MainViewModel list = new MainViewModel();

        public MainViewModelTests()
        {
            // Lay sets YOUTUBE_STORE before any item exists, so each YouTubeClient, which reads
            // the variable when it is built, uses the temporary folder.
            Store.Lay();
        }

        /// <summary>
        /// Goes through the same Address and AddCommand path as the window, and returns the last
        /// item because Add inserts at Items.Count.
        /// </summary>
        private DownloaderViewModel Add(string address, bool downloadVideo = false)
        {
            list.DownloadVideo = downloadVideo;
            list.Address = address;
            list.AddCommand.Execute(null);
            return list.Items.Last();
        }

        [Fact]
        public void AddedItemIsRemovedByItsDeleteCommand()
        {
            var item = Add("https://www.youtube.com/watch?v=aaaaaaaaaaa&list=PL1");

            // The video pattern takes the 11 characters after v=, and "&" stops both matches, so
            // the list value is "PL1".
            Assert.Equal("aaaaaaaaaaa", item.Worker.VideoID);
            Assert.Equal("PL1", item.PlaylistID);
            Assert.Equal("", list.Address);

            item.DeleteCommand.Execute(null);

            Assert.Empty(list.Items);
        }

        [Fact]
        public void TextWithNoVideoIdAddsNothing()
        {
            list.Address = "";
            list.AddCommand.Execute(null);
            // A playlist page has list= but no v=, no youtu.be/ and no 11-character id at the
            // start, so the video match fails and nothing is added.
            list.Address = "https://www.youtube.com/playlist?list=PL1";
            list.AddCommand.Execute(null);

            Assert.Empty(list.Items);
        }

        [Fact]
        public async Task PlaylistExpandsInPlaceIntoNumberedTracks()
        {
            var first = Add("aaaaaaaaaaa");
            var item = Add("https://youtu.be/aaaaaaaaaaa?list=PL1", true);

            item.PlaylistCommand.Execute(null);
            // Three items means the expanded item is gone and its two tracks took its index,
            // behind the first item.
            await Store.Until(() => list.Items.Count == 3);

            Assert.Same(first, list.Items[0]);
            var tracks = list.Items.Skip(1).ToList();
            Assert.Equal(new[] { "bbbbbbbbbbb", "aaaaaaaaaaa" }, tracks.Select(t => t.Worker.VideoID));
            // Track numbers are the loop index plus one, and the count is the playlist's length:
            // tracks 1 and 2 of 2.
            Assert.Equal(new uint?[] { 1, 2 }, tracks.Select(t => t.TrackTag));
            Assert.All(tracks, t => Assert.Equal(2u, t.TrackCountTag));
            // Expand passes the replaced item's DownloadVideo on to each track.
            Assert.All(tracks, t => Assert.True(t.DownloadVideo));
        }

        [Fact]
        public async Task PlaylistThatCannotLoadCancelsTheItem()
        {
            var item = Add("https://www.youtube.com/watch?v=aaaaaaaaaaa&list=PLmissing");
            // Loaded first, so that the item's own load can't end after the failure.
            await Store.Until(() => item.TitleTag != null);

            item.PlaylistCommand.Execute(null);
            // Expand's catch puts the exception message, which mentions the missing playlist, into
            // the status and cancels the item, which stays in the list.
            await Store.Until(() => item.CurrentState == WorkState.Cancelled);

            Assert.Contains("PLmissing", item.PrimaryStatusText);
            Assert.Same(item, list.Items.Single());
        }

        [Fact]
        public async Task EditorOpensForAudioItemsOnlyAndDoneReturnsToReady()
        {
            var audio = Add("aaaaaaaaaaa");
            var video = Add("bbbbbbbbbbb", true);
            await Store.Until(() => audio.TitleTag != null && video.TitleTag != null);

            // The test expects a video item to refuse the edit request: it stays Ready and the
            // panel stays closed.
            video.EditCommand.Execute(null);
            Assert.Equal(WorkState.Ready, video.CurrentState);
            Assert.False(list.IsEditing);

            audio.EditCommand.Execute(null);
            Assert.Same(audio, list.EditedItem);
            Assert.Equal(WorkState.RequestEdit, audio.CurrentState);

            // DoneCommand sets the item back to Ready before clearing EditedItem; OnItemChanged
            // sees that Ready change but matches no request case.
            list.DoneCommand.Execute(null);
            Assert.Equal(WorkState.Ready, audio.CurrentState);
            Assert.Null(list.EditedItem);
        }
    }
}
