using System;

namespace SoDA
{
    /// <summary>
    /// One row of the track grid: what one MP3 is cut from and tagged with.
    /// </summary>
    public class TracklistEntry
    {
        public TracklistEntry(int trackNumber, string title, string artist, string album, bool compilation, TimeSpan start, TimeSpan end)
        {
            TrackNumber = trackNumber;
            Title = title;
            Artist = artist;
            Album = album;
            Compilation = compilation;
            Start = start;
            End = end;
        }

        public int TrackNumber { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public bool Compilation { get; set; }

        public TimeSpan Start { get; set; }

        public TimeSpan End { get; set; }
    }
}
