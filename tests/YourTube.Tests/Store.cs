using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace YourTube.Tests
{
    /// <summary>
    /// A temporary folder laid out as the YouTube stand-in reads it, named by YOUTUBE_STORE for
    /// every test.
    /// </summary>
    public static class Store
    {
        private static readonly Lazy<string> Folder = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Video(folder, "aaaaaaaaaaa", "Band - Song - Live");
            Video(folder, "bbbbbbbbbbb", "Other Song");
            File.WriteAllLines(Path.Combine(folder, "PL1.txt"), new[] { "bbbbbbbbbbb", "aaaaaaaaaaa" });
            Environment.SetEnvironmentVariable("YOUTUBE_STORE", folder);
            return folder;
        });

        public static string Lay() => Folder.Value;

        /// <summary>
        /// Streams of 1 MiB (128) and 4 MiB (64) of audio, 2 MiB (720p) and 5 MiB (360p) of video.
        /// </summary>
        private static void Video(string folder, string id, string title)
        {
            var video = Directory.CreateDirectory(Path.Combine(folder, id)).FullName;
            File.WriteAllLines(Path.Combine(video, "video.txt"), new[] { title, "00:03:25" });
            foreach (var (name, mebibytes) in new[] { ("audio-128.m4a", 1), ("audio-64.webm", 4), ("video-720p.mp4", 2), ("video-360p.webm", 5) })
                using (var stream = File.Create(Path.Combine(video, name)))
                    stream.SetLength(mebibytes * 1048576);
        }

        /// <summary>
        /// Waits, without blocking the test's thread, until condition holds, for ten seconds at most.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
