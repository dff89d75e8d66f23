using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using SoDA;

namespace YouTubeSongSplitter
{
    /// <summary>
    /// A video read with youtube-dl: its tracklist, thumbnail and channel avatar, and its audio cut into tagged MP3s.
    /// </summary>
    public class YouTubeVideo
    {
        /// <summary>
        /// Reads the video's information with youtube-dl; throws with youtube-dl's message when it can't.
        /// </summary>
        /// <param name="uri">The link of the video.</param>
        /// <param name="worker">The worker that every step reports to.</param>
        public YouTubeVideo(Uri uri, BackgroundWorker worker)
        {
            _Uri = uri;
            _Worker = worker;

            // Run throws when youtube-dl exits with an error, so a link it can't read never
            // reaches the parse.
            JsonNode info = JsonNode.Parse(Run(_Globals.YOUTUBE_DL_EXE, "--dump-json", uri.ToString()))!;
            _Title = (string?)info["title"] ?? string.Empty;
            _Uploader = (string?)info["uploader"] ?? string.Empty;
            _Description = (string?)info["description"] ?? string.Empty;
            // A missing duration gives zero, and the last track then ends with zero.
            _Duration = TimeSpan.FromSeconds((double?)info["duration"] ?? 0);
            _ThumbnailUrl = (string?)info["thumbnail"];
            // With neither link there is no avatar to fetch, and TracksInfo() skips that step.
            _ChannelUrl = (string?)info["channel_url"] ?? (string?)info["uploader_url"];
        }

        /// <summary>
        /// The files of the channel's avatar pictures, smallest first.
        /// </summary>
        public List<string> ChannelAvatars { get; } = new();

        /// <summary>
        /// Fetches the channel's avatar, then reads the tracks from the lines of the video's description.
        /// </summary>
        /// <returns>The tracks; none when the description holds no time code.</returns>
        public TracksInfo TracksInfo()
        {
            if (_ChannelUrl is not null)
            {
                _Worker.ReportProgress(0, "Reading the channel's avatar ...");
                // The channel is read as a playlist; only its thumbnails are used.
                JsonNode channel = JsonNode.Parse(Run(_Globals.YOUTUBE_DL_EXE, "--dump-single-json", "--playlist-items", "0", _ChannelUrl))!;
                JsonArray thumbnails = channel["thumbnails"]?.AsArray() ?? new JsonArray();
                // Only square pictures are kept, and one without a width or height is skipped;
                // ordering by width gives smallest first.
                foreach (JsonNode? avatar in thumbnails.Where(t => (int?)t?["width"] is int width && width == (int?)t["height"]).OrderBy(t => (int?)t?["width"]))
                {
                    // The count names each file, so avatar0, avatar1 and so on never overwrite
                    // each other.
                    ChannelAvatars.Add(Download((string)avatar!["url"]!, $"avatar{ChannelAvatars.Count}"));
                }
            }
            return TracksInfo(_Description.Split('\n'));
        }

        /// <summary>
        /// Reads the tracks from the lines of a tracklist: each line that holds a time code is a track.
        /// </summary>
        /// <param name="list">The lines of the tracklist.</param>
        /// <returns>The tracks, each ending where the next one starts, the last one with the video.</returns>
        public TracksInfo TracksInfo(string[] list)
        {
            // The thumbnail is downloaded once, so a later call with a dropped tracklist reuses
            // it; no thumbnail link gives an empty string.
            _Thumbnail ??= _ThumbnailUrl is null ? string.Empty : Download(_ThumbnailUrl, "thumbnail");
            _Worker.ReportProgress(0, _Thumbnail);

            List<TrackInfo> tracks = new();
            foreach (string line in list)
            {
                // A line is a track when any word between spaces is a time code, wherever it
                // stands in the line.
                if (line.Split(' ').Any(TrackInfo.IsTimeCode))
                {
                    // The number is the track's place among the time-coded lines, from 1, whatever
                    // number the line itself holds.
                    TrackInfo track = new(line.Trim(), tracks.Count + 1);
                    // The previous track ends where this one starts: starts 0:00 and 0:04 give the
                    // first an end of 0:03.
                    tracks.LastOrDefault()?.TimeCodeEnd(track.TimeCodeStart());
                    tracks.Add(track);
                    _Worker.ReportProgress(0, track.Title(track.TrackNo, string.Empty));
                }
            }
            // With no time-coded line the list stays empty and nothing is set.
            tracks.LastOrDefault()?.TimeCodeEnd(_Duration);

            // Characters that can't be in a file name are dropped, not replaced.
            string destDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), string.Concat(_Title.Split(Path.GetInvalidFileNameChars())));
            return new(destDirectory, tracks, _Thumbnail, ChannelAvatars, _Title, _Uploader);
        }

        /// <summary>
        /// Downloads the audio and cuts it into one tagged MP3 for each row of the track list.
        /// </summary>
        /// <param name="tracksInfo">The tracks, with the rows as the user edited them.</param>
        public void ExtractAudioIntoTracks(TracksInfo tracksInfo)
        {
            _Worker.ReportProgress(0, "Downloading the audio ...");
            // youtube-dl picks the extension, so the file is found by its name alone.
            Run(_Globals.YOUTUBE_DL_EXE, "-f", "bestaudio", "-o", Path.Combine(_TempDirectory, "audio.%(ext)s"), _Uri.ToString());
            // The temporary folder belongs to this instance, so the only audio file in it is this
            // video's.
            string audio = Directory.GetFiles(_TempDirectory, "audio.*")[0];

            Directory.CreateDirectory(tracksInfo.DestDirectory);
            // The rows are cut as the user edited them, not as the tracks were read.
            for (int i = 0; i < tracksInfo.TrackList.Count; i++)
            {
                TracklistEntry entry = tracksInfo.TrackList[i];
                // A quoted line's title is the title as it is, so TrackInfo names the file from the edited title.
                string fileName = new TrackInfo($"\"{entry.Title}\"").Title(entry.TrackNumber, ".mp3");
                // A track's end is the next start less one second: it runs to the end of that second.
                Run(_Globals.FFMPEG_EXE, "-nostdin", "-y", "-loglevel", "error", "-i", audio, "-vn",
                    "-ss", entry.Start.ToString(), "-to", entry.End.Add(new(0, 0, 1)).ToString(), "-id3v2_version", "3",
                    "-metadata", $"title={entry.Title}", "-metadata", $"artist={entry.Artist}", "-metadata", $"album={entry.Album}",
                    "-metadata", $"track={entry.TrackNumber}", "-metadata", $"compilation={(entry.Compilation ? 1 : 0)}",
                    Path.Combine(tracksInfo.DestDirectory, fileName));
                // Counting i + 1 makes the last report 100; integer division makes the first of
                // three 33.
                _Worker.ReportProgress((i + 1) * 100 / tracksInfo.TrackList.Count, fileName);
            }
        }

        /// <summary>
        /// Downloads a picture into the temporary folder; dwebp turns a WebP picture into a .jpg file.
        /// </summary>
        private string Download(string url, string name)
        {
            // The download is waited for here; every method of this class is synchronous.
            byte[] bytes = _Http.GetByteArrayAsync(url).GetAwaiter().GetResult();
            string picture = Path.Combine(_TempDirectory, name + ".jpg");
            // A WebP file is a RIFF file with "WEBP" in bytes 8 to 11; the length check keeps the
            // read inside the array.
            if (bytes.Length > 12 && Encoding.ASCII.GetString(bytes, 8, 4) == "WEBP")
            {
                string webP = Path.ChangeExtension(picture, ".webp");
                File.WriteAllBytes(webP, bytes);
                Run(_Globals.DWEBP_EXE, webP, "-o", picture);
            }
            else
            {
                File.WriteAllBytes(picture, bytes);
            }
            return picture;
        }

        /// <summary>
        /// Runs a program and returns what it writes; throws with what it writes to its error output when it fails.
        /// </summary>
        private static string Run(string fileName, params string[] arguments)
        {
            ProcessStartInfo startInfo = new(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using Process process = Process.Start(startInfo)!;
            // The error output is read at the same time as the output, so neither pipe fills up
            // and stalls the program.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(error.Result);
            }
            return output;
        }

        private static readonly HttpClient _Http = new();

        private readonly Globals _Globals = new();
        private readonly string _TempDirectory = Directory.CreateTempSubdirectory("SoDA").FullName;

        private readonly Uri _Uri;
        private readonly BackgroundWorker _Worker;
        private readonly string _Title;
        private readonly string _Uploader;
        private readonly string _Description;
        private readonly TimeSpan _Duration;
        private readonly string? _ThumbnailUrl;
        private readonly string? _ChannelUrl;
        private string? _Thumbnail;
    }
}
