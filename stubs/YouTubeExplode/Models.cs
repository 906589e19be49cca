// Stand-in for the YouTubeExplode models of a video and a playlist, as the stand-in client in this
// folder reads them. Only the members that the program calls.
using System;
using System.Collections.Generic;

namespace YouTubeExplode.Models
{
    public class Video
    {
        public string Id { get; }

        public string Title { get; }

        public TimeSpan Duration { get; }

        public ThumbnailSet Thumbnails { get; }

        public Video(string id, string title, TimeSpan duration, string lowResUrl)
        {
            Id = id;
            Title = title;
            Duration = duration;
            Thumbnails = new ThumbnailSet(lowResUrl);
        }

        public string GetUrl() => "https://www.youtube.com/watch?v=" + Id;
    }

    public class ThumbnailSet
    {
        public string LowResUrl { get; }

        public ThumbnailSet(string lowResUrl)
        {
            LowResUrl = lowResUrl;
        }
    }

    public class Playlist
    {
        public IReadOnlyList<Video> Videos { get; }

        public Playlist(IReadOnlyList<Video> videos)
        {
            Videos = videos;
        }
    }
}
