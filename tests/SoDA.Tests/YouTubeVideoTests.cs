/*
 * Runs YouTubeVideo end to end against a local site that site.sh serves, with yt-dlp, dwebp and
 * ffmpeg reached through the names Globals gives them. One StandInSite is shared by every test in
 * the class. It links the programs, points HOME at a temporary folder, starts the site and waits
 * until it answers. Each test gets its own worker, whose string reports are gathered into
 * _Reports, so tests can check what the window would have shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

using SoDA;
using YouTubeSongSplitter;
using Xunit;

namespace SoDA.Tests
{
    /// <summary>
    /// Serves stubs/site.sh on a free port for the tests, with HOME (and so the Music folder) in a temporary folder,
    /// and links the names that Globals gives the programs to Debian's youtube-dl, dwebp and ffmpeg.
    /// </summary>
    public sealed class StandInSite : IDisposable
    {
        public StandInSite()
        {
            Globals globals = new();
            foreach ((string link, string program) in new[] { (globals.YOUTUBE_DL_EXE, "/usr/bin/yt-dlp"), (globals.DWEBP_EXE, "/usr/bin/dwebp"), (globals.FFMPEG_EXE, "/usr/bin/ffmpeg") })
            {
                // Existing links are kept, so a later run reuses the ones an earlier run made.
                if (!File.Exists(link))
                {
                    File.CreateSymbolicLink(link, program);
                }
            }
            Environment.SetEnvironmentVariable("HOME", Home);
            Music = Directory.CreateDirectory(Path.Combine(Home, "Music")).FullName;

            // Port 0 makes the system pick a free port. The listener is stopped at once so that
            // site.sh can bind that port.
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _Address = $"http://127.0.0.1:{port}/";

            string root = AppContext.BaseDirectory;
            // This walks up from the build output until it reaches the folder that holds stubs.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root)!;
            }
            _Server = Process.Start("bash", new[] { Path.Combine(root, "stubs", "site.sh"), port.ToString(), Path.Combine(Home, "site") });

            using HttpClient http = new();
            // The loop polls the tracklist page every 200 ms. The filter stops catching once i
            // reaches 150, so after about 30 s (150 × 200 ms) the HttpRequestException escapes and
            // the fixture fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    http.GetStringAsync(Page("tracklist")).GetAwaiter().GetResult();
                    break;
                }
                catch (HttpRequestException) when (i < 150)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public Uri Page(string name) => new(_Address + name + ".html");

        public void Dispose()
        {
            // The whole process tree is killed, so programs started by the bash script end as
            // well. Home is then removed together with Music and the site.
            _Server.Kill(true);
            Directory.Delete(Home, true);
        }

        public readonly string Home = Directory.CreateTempSubdirectory("SoDA.Tests").FullName;
        public readonly string Music;

        private readonly string _Address;
        private readonly Process _Server;
    }

    /// <summary>
    /// The jobs under the window, run through YouTubeVideo on the stand-in site as the window's worker runs them.
    /// </summary>
    public class YouTubeVideoTests : IClassFixture<StandInSite>
    {
        public YouTubeVideoTests(StandInSite site)
        {
            _Site = site;
            // Every report YouTubeVideo makes carries a string, whether a message, a title, a file
            // name or the thumbnail path.
            _Worker.ProgressChanged += (sender, e) => _Reports.Add((string)e.UserState!);
        }

        [Fact]
        public void ADroppedLinkGivesTheTracksOfItsDescriptionAndItsThumbnail()
        {
            TracksInfo tracksInfo = new YouTubeVideo(_Site.Page("tracklist"), _Worker).TracksInfo();

            Assert.Equal(new[] { "Opening", "Middle", "Closing" }, tracksInfo.Tracks.Select(track => track.Title()));
            Assert.Equal(new[] { 0.0, 4, 7 }, tracksInfo.Tracks.Select(track => track.TimeCodeStart().TotalSeconds));
            // Each end is the next start less one second (4 − 1 = 3, 7 − 1 = 6). The last end is
            // the video's 9-second duration.
            Assert.Equal(new[] { 3.0, 6, 9 }, tracksInfo.Tracks.Select(track => track.TimeCodeEnd().TotalSeconds));
            Assert.EndsWith(".jpg", tracksInfo.Thumbnail);
            // WebP files begin with RIFF, so any other start shows that the picture went through
            // dwebp.
            Assert.NotEqual("RIFF", File.ReadAllText(tracksInfo.Thumbnail)[..4]);
            Assert.Contains(tracksInfo.Thumbnail, _Reports);
            Assert.Equal(Path.Combine(_Site.Music, "Stub Artist - Stub Album"), tracksInfo.DestDirectory);
        }

        [Fact]
        public void ALinkWithoutTracklistTakesADroppedOne()
        {
            YouTubeVideo video = new(_Site.Page("notracklist"), _Worker);

            // A description with no time code gives no tracks.
            Assert.Empty(video.TracksInfo().Tracks);

            // The first line holds no time code and is skipped, so numbering starts at 1 with
            // "One". Ends are 6 − 1 = 5 and the duration, 9.
            TracksInfo tracksInfo = video.TracksInfo(new[] { "My tracklist", "00:00 A - One", "00:06 B - Two" });
            Assert.Equal(new[] { 1, 2 }, tracksInfo.Tracks.Select(track => track.TrackNo));
            Assert.Equal(new[] { "One", "Two" }, tracksInfo.Tracks.Select(track => track.Title()));
            Assert.Equal(new[] { 5.0, 9 }, tracksInfo.Tracks.Select(track => track.TimeCodeEnd().TotalSeconds));
        }

        [Fact]
        public void DownloadCutsTheEditedRowsIntoTaggedMp3sThatMeet()
        {
            YouTubeVideo video = new(_Site.Page("tracklist"), _Worker);
            TracksInfo tracksInfo = video.TracksInfo();
            tracksInfo.InitializeTrackList();
            tracksInfo.TrackList[1].Title = "Edited/Middle";

            video.ExtractAudioIntoTracks(tracksInfo);

            string[] files = { "01. Opening.mp3", "02. Edited Middle.mp3", "03. Closing.mp3" };
            Assert.Equal(files, Directory.GetFiles(tracksInfo.DestDirectory).Select(Path.GetFileName).Order());
            JsonNode[] probes = files.Select(file => Probe(Path.Combine(tracksInfo.DestDirectory, file))).ToArray();
            // ffmpeg cuts from Start to End plus one second: 0→4 gives 4 s, 4→7 gives 3 s, 7→10
            // gives 3 s.
            Assert.Equal(new[] { 4.0, 3.0, 3.0 }, probes.Select(probe => Math.Round(double.Parse((string)probe["duration"]!), 1)));
            JsonNode tags = probes[1]["tags"]!;
            Assert.Equal("Edited/Middle", (string?)tags["title"]);
            // The artist comes from the description line. Editing the title leaves it unchanged.
            Assert.Equal("Second Artist", (string?)tags["artist"]);
            Assert.Equal("Stub Album", (string?)tags["album"]);
            Assert.Equal("2", (string?)tags["track"]);
            Assert.Equal("1", (string?)tags["compilation"]);
            Assert.Contains("03. Closing.mp3", _Reports);
        }

        [Fact]
        public void ALinkThatYoutubeDlCantReadThrowsWithItsMessage()
        {
            // yt-dlp fails on the missing page, and Run throws with its error output, which names
            // the 404.
            Exception error = Assert.ThrowsAny<Exception>(() => new YouTubeVideo(_Site.Page("missing"), _Worker));

            Assert.Contains("404", error.Message);
        }

        private static JsonNode Probe(string file)
        {
            using Process ffprobe = Process.Start(new ProcessStartInfo("ffprobe", new[] { "-v", "error", "-show_entries", "format=duration:format_tags", "-of", "json", file }) { RedirectStandardOutput = true })!;
            return JsonNode.Parse(ffprobe.StandardOutput.ReadToEnd())!["format"]!;
        }

        private readonly StandInSite _Site;
        /// <summary>
        /// Without WorkerReportsProgress, ReportProgress would throw.
        /// </summary>
        private readonly BackgroundWorker _Worker = new() { WorkerReportsProgress = true };
        private readonly List<string> _Reports = new();
    }
}
