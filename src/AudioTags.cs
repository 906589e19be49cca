/*
 * Holds optional tag values and writes the ones that are set into an existing audio file with
 * TagLib. Tags that are left unset keep whatever value the file already had.
 */
namespace YourTube.Downloader
{
    /// <summary>
    /// The tags written into a converted audio file. Tags left null are not written.
    /// </summary>
    public class AudioTags
    {
        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public string Artist { get; set; }

        public string Genre { get; set; }

        public string Title { get; set; }

        public uint? Track { get; set; }

        public uint? TrackCount { get; set; }

        public uint? Year { get; set; }

        public void Write(string path)
        {
            using (var file = TagLib.File.Create(path))
            {
                if (Album != null) file.Tag.Album = Album;
                // TagLib keeps album artists, performers and genres as arrays, so each single
                // value becomes a one-element array that replaces any existing list.
                if (AlbumArtist != null) file.Tag.AlbumArtists = new[] { AlbumArtist };
                if (Artist != null) file.Tag.Performers = new[] { Artist };
                if (Genre != null) file.Tag.Genres = new[] { Genre };
                if (Title != null) file.Tag.Title = Title;
                // Numeric tags are tested with HasValue rather than against zero, so an explicit
                // zero is still assigned.
                if (Track.HasValue) file.Tag.Track = Track.Value;
                if (TrackCount.HasValue) file.Tag.TrackCount = TrackCount.Value;
                if (Year.HasValue) file.Tag.Year = Year.Value;
                // Nothing reaches the file until Save; the using block then disposes the file
                // handle.
                file.Save();
            }
        }
    }
}
