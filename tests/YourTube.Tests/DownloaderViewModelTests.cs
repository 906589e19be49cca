/*
 * Checks single DownloaderViewModel items against the temporary store, and checks that AudioTags
 * writes into a real file made by ffmpeg. The tests expect items to load on their own after
 * construction, so they poll with Store.Until before asserting.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EmergenceGuardian.FFmpeg;
using Xunit;
using YourTube.Downloader;

namespace YourTube.Tests
{
    public class DownloaderViewModelTests
    {
        public DownloaderViewModelTests()
        {
            Store.Lay();
        }

        [Fact]
        public async Task LoadingReachesReadyWithTitleSizeAndTags()
        {
            // This id names a folder that Store lays out with a 128 and a 64 audio stream and a
            // 720p and a 360p video stream.
            var item = new DownloaderViewModel("aaaaaaaaaaa", false);

            await Store.Until(() => item.TitleTag != null);

            Assert.Equal(WorkState.Ready, item.CurrentState);
            // The stored title "Band - Song - Live" is expected to split at the first " - " into
            // artist "Band" and title "Song - Live".
            Assert.Equal("Band - Song - Live", item.PrimaryStatusText);
            // The highest streams are 720p and 128, not the largest files.
            Assert.Equal("~3 MiB", item.SecondaryStatusText);
            Assert.Equal("Band", item.ArtistTag);
            Assert.Equal("Song - Live", item.TitleTag);
        }

        [Fact]
        public async Task TogglingVideoOnAReadyItemRefreshesTheEditorPanels()
        {
            var item = new DownloaderViewModel("aaaaaaaaaaa", false);
            await Store.Until(() => item.TitleTag != null);
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Switching DownloadVideo on a loaded item is expected to raise change events for the
            // visibility of both editor panels.
            item.DownloadVideo = true;

            Assert.Contains("AudioEditVisibility", raised);
            Assert.Contains("VideoEditVisibility", raised);
        }

        [Fact]
        public async Task MissingVideoEndsCancelledWithTheError()
        {
            // The store has no folder for this id, so loading is expected to fail and leave the
            // item Cancelled, with an error that names the id.
            var item = new DownloaderViewModel("zzzzzzzzzzz", false);

            await Store.Until(() => item.CurrentState == WorkState.Cancelled);

            Assert.Contains("zzzzzzzzzzz", item.PrimaryStatusText);
            Assert.Equal("Cancelled", item.SecondaryStatusText);
        }

        [Fact]
        public void AudioTagsAreWrittenIntoTheFile()
        {
            var path = Path.Combine(Store.Lay(), "tone.mp3");
            // The stub's RunFFmpeg adds -y, so a file left by an earlier run is overwritten; the
            // lavfi sine source makes one second of tone to tag.
            new FFmpegProcess().RunFFmpeg($"-f lavfi -i sine=duration=1 \"{path}\"", ProcessOutput.Error);

            // Album is left null, so Write sets no album, which the last assertion expects.
            new AudioTags { Artist = "Band", Title = "Song", Track = 2, TrackCount = 5, Year = 2020 }.Write(path);

            using (var file = TagLib.File.Create(path))
            {
                Assert.Equal(new[] { "Band" }, file.Tag.Performers);
                Assert.Equal("Song", file.Tag.Title);
                Assert.Equal(2u, file.Tag.Track);
                Assert.Equal(5u, file.Tag.TrackCount);
                Assert.Equal(2020u, file.Tag.Year);
                Assert.Null(file.Tag.Album);
            }
        }
    }
}
