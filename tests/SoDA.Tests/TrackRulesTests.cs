/*
 * Checks, through TrackInfo and TracksInfo alone, how a tracklist line splits into artist, title
 * and start, which strings count as time codes and track numbers, and how a video title, its
 * tracks and the uploader settle a row's artist, album and compilation flag. The Info helper
 * builds a TracksInfo from bare lines, with no download and no worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SoDA;
using YouTubeSongSplitter;
using Xunit;

namespace SoDA.Tests
{
    /// <summary>
    /// The rules that the grid's rows rest on: how a tracklist line is read, and what a row's artist, album and compilation are.
    /// </summary>
    public class TrackRulesTests
    {
        [Theory]
        [InlineData("00:00 Artist - Title", "Artist", "Title", "00:00:00")]
        [InlineData("1. Artist - Title 3:15", "Artist", "Title", "00:03:15")]
        [InlineData("1:02:03 | Artist - Title", "Artist", "Title", "01:02:03")]
        [InlineData("0:30 Artist - \"Title | Live\"", "Artist", "Title | Live", "00:00:30")]
        [InlineData("2:45 Title", "", "Title", "00:02:45")]
        public void ATrackLineGivesArtistTitleAndStart(string line, string artist, string title, string start)
        {
            TrackInfo track = new(line, 1);

            Assert.Equal(artist, track.Artist());
            Assert.Equal(title, track.Title());
            Assert.Equal(TimeSpan.Parse(start), track.TimeCodeStart());
        }

        [Fact]
        public void TimeCodesAndTrackNumbersAreKnownAtTheirEdges()
        {
            Assert.True(TrackInfo.IsTimeCode("59:59"));
            Assert.True(TrackInfo.IsTimeCode("1:02:03"));
            Assert.False(TrackInfo.IsTimeCode("60:00"));
            Assert.False(TrackInfo.IsTimeCode("-1:00"));
            Assert.False(TrackInfo.IsTimeCode("12"));
            Assert.False(TrackInfo.IsTimeCode("1:02:03:04"));
            Assert.Equal(new TimeSpan(1, 15, 0), new TrackInfo("75:00 Title", 1).TimeCodeStart());

            Assert.True(TrackInfo.IsTrackNumber("1."));
            Assert.False(TrackInfo.IsTrackNumber("1.5"));
            // A colon inside the number rules it out, so a time code never passes as a track
            // number.
            Assert.False(TrackInfo.IsTrackNumber("1:2."));
            Assert.False(TrackInfo.IsTrackNumber("One."));
        }

        [Fact]
        public void AnEndThatWasNeverSetIsAnError()
        {
            Assert.ThrowsAny<Exception>(() => new TrackInfo("00:00 Artist - Title", 1).TimeCodeEnd());
        }

        [Fact]
        public void AVideoTitleGivesArtistAndAlbum()
        {
            Assert.Equal("Band", Info("Band - Album").Artist());
            Assert.Equal("Album", Info("Band - Album").Album());
            Assert.Equal(string.Empty, Info("Summer Mix").Artist());
            Assert.Equal("Summer Mix", Info("Summer Mix").Album());
        }

        [Fact]
        public void ItIsACompilationUnlessOnlyTheTitleNamesAnArtist()
        {
            // Only the middle case is not a compilation: the video title names an artist and no
            // track does.
            Assert.True(Info("Band - Album", "00:00 Guest - One").Compilation());
            Assert.False(Info("Band - Album", "00:00 One").Compilation());
            Assert.True(Info("Summer Mix", "00:00 One").Compilation());
        }

        [Fact]
        public void ARowsArtistIsTheTracksElseTheTitlesElseTheUploader()
        {
            TracksInfo titled = Info("Band - Album", "00:00 Guest - One", "00:05 Two");
            TracksInfo untitled = Info("Summer Mix", "00:00 One");

            // The rows are built by InitializeTrackList, so it runs before TrackList is read.
            titled.InitializeTrackList();
            untitled.InitializeTrackList();

            // The second line names no artist, so its row falls back to "Band" from the video
            // title.
            Assert.Equal(new[] { "Guest", "Band" }, titled.TrackList.Select(entry => entry.Artist));
            Assert.Equal("Uploader", untitled.TrackList[0].Artist);
        }

        private static TracksInfo Info(string videoTitle, params string[] lines)
        {
            List<TrackInfo> tracks = lines.Select((line, i) => new TrackInfo(line, i + 1)).ToList();
            tracks.ForEach(track => track.TimeCodeEnd(new(0, 9, 0)));
            // The arguments follow YouTubeVideo's call: destination, tracks, thumbnail, avatars,
            // video title, uploader.
            return new(string.Empty, tracks, string.Empty, new(), videoTitle, "Uploader");
        }
    }
}
