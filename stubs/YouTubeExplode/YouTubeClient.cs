// Stand-in for the YouTubeExplode client: YouTube can't be reached from here, so this client reads a
// local folder that stands in for it, named by the environment variable YOUTUBE_STORE (the working
// folder when unset). The README shows its layout. Only the members that the program calls.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using YouTubeExplode.Models;
using YouTubeExplode.Models.MediaStreams;

namespace YouTubeExplode
{
    public class YouTubeClient
    {
        private readonly string Store = Environment.GetEnvironmentVariable("YOUTUBE_STORE") ?? "";

        public Task<Video> GetVideoAsync(string videoId)
        {
            return Task.Run(() => ReadVideo(videoId));
        }

        public Task<Playlist> GetPlaylistAsync(string playlistId)
        {
            return Task.Run(() => new Playlist(File.ReadAllLines(Path.Combine(Store, playlistId + ".txt")).Select(ReadVideo).ToList()));
        }

        public Task<MediaStreamInfoSet> GetVideoMediaStreamInfosAsync(string videoId)
        {
            return Task.Run(() =>
            {
                var files = new DirectoryInfo(Path.Combine(Store, videoId)).GetFiles();
                // The label is what stands between "audio-" or "video-" and the extension.
                string Label(FileInfo file) => Path.GetFileNameWithoutExtension(file.Name).Substring(6);
                Container ContainerOf(FileInfo file) => (Container)Enum.Parse(typeof(Container), file.Extension.TrimStart('.'), true);

                return new MediaStreamInfoSet(
                    files.Where(f => f.Name.StartsWith("audio-"))
                        .Select(f => new AudioStreamInfo(f.FullName, f.Length, ContainerOf(f), long.Parse(Label(f)))).ToList(),
                    files.Where(f => f.Name.StartsWith("video-"))
                        .Select(f => new VideoStreamInfo(f.FullName, f.Length, ContainerOf(f), Label(f))).ToList());
            });
        }

        /// <summary>
        /// Copies the stream's file into output, reporting the fraction done. A cancelled token ends
        /// it with TaskCanceledException.
        /// </summary>
        public async Task DownloadMediaStreamAsync(MediaStreamInfo info, Stream output, IProgress<double> progress, CancellationToken cancellationToken)
        {
            using (var input = File.OpenRead(info.FilePath))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancellationToken.IsCancellationRequested) throw new TaskCanceledException();
                    await output.WriteAsync(buffer, 0, read);
                    progress?.Report((double)input.Position / input.Length);
                }
            }
        }

        /// <summary>
        /// The folder's video.txt holds the title on its first line and the duration on its second.
        /// </summary>
        private Video ReadVideo(string videoId)
        {
            var folder = Path.Combine(Store, videoId);
            var lines = File.ReadAllLines(Path.Combine(folder, "video.txt"));
            return new Video(videoId, lines[0], TimeSpan.Parse(lines[1]), Path.GetFullPath(Path.Combine(folder, "thumbnail.jpg")));
        }
    }
}
