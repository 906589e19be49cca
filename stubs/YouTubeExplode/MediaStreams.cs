// Stand-in for the YouTubeExplode stream models: each stream is a file in the video's folder of the
// stand-in store. Only the members that the program calls.
using System.Collections.Generic;
using System.Linq;

namespace YouTubeExplode.Models.MediaStreams
{
    public enum Container
    {
        Mp4,
        M4A,
        WebM
    }

    public class MediaStreamInfo
    {
        internal string FilePath { get; }

        public long Size { get; }

        public Container Container { get; }

        protected MediaStreamInfo(string filePath, long size, Container container)
        {
            FilePath = filePath;
            Size = size;
            Container = container;
        }
    }

    public class AudioStreamInfo : MediaStreamInfo
    {
        public long Bitrate { get; }

        public AudioStreamInfo(string filePath, long size, Container container, long bitrate) : base(filePath, size, container)
        {
            Bitrate = bitrate;
        }
    }

    public class VideoStreamInfo : MediaStreamInfo
    {
        /// <summary>
        /// The height followed by "p", e.g. "720p".
        /// </summary>
        public string VideoQualityLabel { get; }

        public VideoStreamInfo(string filePath, long size, Container container, string videoQualityLabel) : base(filePath, size, container)
        {
            VideoQualityLabel = videoQualityLabel;
        }
    }

    public class MediaStreamInfoSet
    {
        public IReadOnlyList<AudioStreamInfo> Audio { get; }

        public IReadOnlyList<VideoStreamInfo> Video { get; }

        public MediaStreamInfoSet(IReadOnlyList<AudioStreamInfo> audio, IReadOnlyList<VideoStreamInfo> video)
        {
            Audio = audio;
            Video = video;
        }
    }

    public static class MediaStreamExtensions
    {
        public static AudioStreamInfo WithHighestBitrate(this IEnumerable<AudioStreamInfo> streams)
        {
            return streams.OrderByDescending(s => s.Bitrate).FirstOrDefault();
        }

        public static VideoStreamInfo WithHighestVideoQuality(this IEnumerable<VideoStreamInfo> streams)
        {
            return streams.OrderByDescending(s => int.Parse(s.VideoQualityLabel.TrimEnd('p'))).FirstOrDefault();
        }

        public static string GetFileExtension(this Container container)
        {
            return container.ToString().ToLowerInvariant();
        }
    }
}
