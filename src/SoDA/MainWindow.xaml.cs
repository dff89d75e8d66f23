/*
 * Drives a drag-and-drop window that turns a dropped link into an editable track list and then
 * hands that list to the video for audio extraction. Each dropped text or click sets the job in
 * Perform and starts the one BackgroundWorker. DoWork does the slow part off the UI thread,
 * ProgressChanged shows images and status, and RunWorkerCompleted advances the job state and
 * updates the controls. TracksInfo holds the album and artist taken from the video title plus its
 * TrackInfo entries, and builds the TracklistEntry rows that the grid edits. TrackInfo parses one
 * tracklist line into start time, artist and title by splitting on dashes, bars, quotes and time
 * codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using SoDA;
using YouTubeSongSplitter;

namespace SoDA
{
    /// <summary>
    /// Combines a video's parsed tracks with its title and uploader. The album and artist of every
    /// row come from splitting the video title on " - ".
    /// </summary>
    public class TracksInfo
    {
        public readonly List<TrackInfo> Tracks;
        public readonly string Thumbnail;
        public readonly List<string> Avatars;
        public readonly string DestDirectory;

        private readonly string _VideoTitle;
        private readonly string _VideoUploader;

        public TracksInfo(string destDirectory, List<TrackInfo> trackInfos, string thumbnail, List<string> avatars, string videoTitle, string videoUploader)
        {
            Tracks = trackInfos;
            Thumbnail = thumbnail;
            Avatars = avatars;

            DestDirectory = destDirectory;

            _VideoTitle = videoTitle;
            _VideoUploader = videoUploader;

            // TrackList starts empty and is only filled by InitializeTrackList, so reading it
            // before that call gives no rows.
            TrackList = new();
        }

        /// <summary>
        /// Takes the part after " - " when the title splits into exactly two parts: "Band - Live
        /// Set" gives "Live Set". "A - B - C" has three parts, so the whole title comes back
        /// unchanged.
        /// </summary>
        public string Album()
        {
            string[] split = _VideoTitle.Split(" - ");
            if (split.Length == 2)
            {
                return split[1].Trim();
            }
            return _VideoTitle;
        }

        /// <summary>
        /// Returns false only when no track line carries its own artist and the title yields an
        /// artist before " - ". Tracks without artists under the title "Band - Live Set" give
        /// false; if any track names an artist, or the title does not split into two parts, the
        /// result is true.
        /// </summary>
        public bool Compilation()
        {
            string[] split = _VideoTitle.Split(" - ");
            string possibleArtist = string.Empty;

            if (split.Length == 2)
            {
                possibleArtist = split[0].Trim();
            }

            bool noTrackArtist = true;
            foreach (TrackInfo track in Tracks)
            {
                if (!string.IsNullOrWhiteSpace(track.Artist()))
                {
                    noTrackArtist = false;
                    break;
                }
            }

            return (!noTrackArtist || (noTrackArtist && string.IsNullOrWhiteSpace(possibleArtist)));
        }

        public string Artist()
        {
            string[] split = _VideoTitle.Split(" - ");
            if (split.Length == 2)
            {
                return split[0].Trim();
            }
            return string.Empty;
        }
        /// <summary>
        /// Rebuilds the rows from scratch, so repeated calls do not append duplicates. Every
        /// track's end must already be set through TimeCodeEnd(TimeSpan) with a non-zero value,
        /// because TimeCodeEnd() throws while it is still zero.
        /// </summary>
        public void InitializeTrackList()
        {
            TrackList = new();

            bool compilation = Compilation();
            foreach (TrackInfo track in Tracks)
            {
                string trackArtist = track.Artist();
                string artist = Artist();
                // The artist falls back from the track's own artist to the title artist, then to
                // the uploader. With no track artist and the title "Band - Set" this gives "Band";
                // a title without a two-part split falls through to the uploader.
                string mp3TrackArtist = (string.IsNullOrWhiteSpace(trackArtist) ? (string.IsNullOrWhiteSpace(artist) ? _VideoUploader : artist) : trackArtist);
                TrackList.Add(new(track.TrackNo,
                                  track.Title(),
                                  mp3TrackArtist,
                                  Album(),
                                  compilation,
                                  track.TimeCodeStart(),
                                  track.TimeCodeEnd()
                                ));
            }
        }

        public List<TracklistEntry> TrackList { get; private set; }
    }
}

namespace YouTubeSongSplitter
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One worker serves every job. The work it does is chosen by Perform when DoWork runs, so
        /// Perform must be set before each RunWorkerAsync call.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _Worker = new();
            _Worker.WorkerReportsProgress = true;
            _Worker.WorkerSupportsCancellation = true;
            _Worker.ProgressChanged += _Worker_ProgressChanged;
            _Worker.RunWorkerCompleted += _Worker_RunWorkerCompleted;
            _Worker.DoWork += _Worker_DoWork;
        }

        /// <summary>
        /// Handles the DoWork event of the worker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The DoWorkEventArgs instance containing the event data.</param>
        private void _Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender is not BackgroundWorker worker)
            {
                return;
            }
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // Runs on the worker thread. The first job builds the video from the dropped URI and
            // returns its track info as the result.
            if (Perform == Jobs.InitializeTrackInfo)
            {
                if (e.Argument is Uri uri)
                {
                    _Video = new YouTubeVideo(uri, worker);
                    TracksInfo tracksInfo = _Video.TracksInfo();
                    e.Result = tracksInfo;

                    // With no tracks found, Perform switches here, so the completed handler asks
                    // for a dropped tracklist instead of showing the grid.
                    if (tracksInfo.Tracks.Count <= 0)
                    {
                        Perform = Jobs.NoTracklistFound;
                    }
                }
            }
            else if (Perform == Jobs.DownloadAndSplit)
            {
                if (_Video != null && _TracksInfo is not null)
                {
                    // Controls belong to the UI thread, so the grid's source is read through its
                    // dispatcher. The loop copies rows back by position, so the grid list must
                    // hold at least as many entries as TrackList.
                    List<TracklistEntry>? tracks = DataGridTrackInfo.Dispatcher.Invoke(() => DataGridTrackInfo.ItemsSource) as List<TracklistEntry>;

                    for (int i = 0; i < _TracksInfo.TrackList.Count; i++)
                    {
                        _TracksInfo.TrackList[i] = tracks[i];
                    }

                    _Video.ExtractAudioIntoTracks(_TracksInfo);
                }
            }
            else if (Perform == Jobs.InitializeTrackInfoFromTrackList)
            {
                // The lines come from a dropped tracklist. _Video already exists here, because
                // this job is only reached after the URI job found no tracks.
                string[] list = e.Argument as string[];
                e.Result = _Video.TracksInfo(list);
            }
        }

        private YouTubeVideo? _Video { get; set; } = null;

        /// <summary>
        /// Handles the ProgressChanged event of the worker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The ProgressChangedEventArgs instance containing the event data.</param>
        private void _Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. During the first job, a status ending in .jpg is taken as an
            // image path and shown in the main image. Any other status loads the first channel
            // avatar into the top image, only while that image is still empty, and sizes the
            // control to the bitmap.
            string progress = e.UserState.ToString();
            if ((Perform == Jobs.InitializeTrackInfo) && progress.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase))
            {
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.StreamSource = new FileStream(progress, FileMode.Open, FileAccess.Read);
                source.EndInit();
                ImageControl.Source = source;
            }
            else
            {
                if (ImageControlTop.Source is null && _Video.ChannelAvatars.Count > 0)
                {
                    BitmapImage source = new BitmapImage();
                    source.BeginInit();
                    source.StreamSource = new FileStream(_Video.ChannelAvatars[0], FileMode.Open, FileAccess.Read);
                    source.EndInit();
                    ImageControlTop.Source = source;
                    ImageControlTop.Width = source.Width;
                    ImageControlTop.Height = source.Height;
                }
            }
            ProgressLabel.Content = progress;
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the worker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The RunWorkerCompletedEventArgs instance containing the event data.</param>
        private void _Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enabled whatever the outcome, since the drop and click handlers disable the
            // button while the worker runs.
            ButtonDownload.IsEnabled = true;
            if (!e.Cancelled && e.Error == null)
            {
                if (Perform == Jobs.InitializeTrackInfo)
                {
                        _TracksInfo = e.Result as TracksInfo;
                    if (_TracksInfo is not null)
                    {
                        _TracksInfo.InitializeTrackList();
                        // The grid is bound to the same TrackList object, so cell edits change
                        // these TracklistEntry rows.
                        DataGridTrackInfo.ItemsSource = _TracksInfo.TrackList;
                        DataGridTrackInfo.Visibility = Visibility.Visible;
                        ButtonDownload.Visibility = Visibility.Visible;
                    }
                }
                else if (Perform == Jobs.DownloadAndSplit)
                {
                    // A finished split moves to Done, which the block below turns into a close
                    // button.
                    Perform = Jobs.Done;
                }
                else if (Perform == Jobs.NoTracklistFound)
                {
                        // Perform is already NoTracklistFound from DoWork, so the next dropped
                        // text is read as tracklist lines.
                        TextBlock1.Text = "Drag tracklist here";
                        TextBlock1.Visibility = Visibility.Visible;
                }
                else if (Perform == Jobs.InitializeTrackInfoFromTrackList)
                {
                    _TracksInfo = e.Result as TracksInfo;
                    if (_TracksInfo is not null)
                    {
                        _TracksInfo.InitializeTrackList();
                        DataGridTrackInfo.ItemsSource = _TracksInfo.TrackList;
                        DataGridTrackInfo.Visibility = Visibility.Visible;
                        ButtonDownload.Visibility = Visibility.Visible;
                    }
                }
            }
            // In Done the download button becomes a close button; its click handler closes the
            // window in this state.
            if (Perform == Jobs.Done)
            {
                ButtonDownload.Content = "Good bye!";
                ButtonDownload.IsEnabled = true;
                ButtonDownload.Visibility = Visibility.Visible;
            }
            // On a failure the message replaces the status. A failed tracklist parse falls back to
            // NoTracklistFound so another list can be dropped. Other jobs keep their state, so
            // after a failed first job a new URI can still be dropped.
            if (e.Error != null)
            {
                ProgressLabel.Content = e.Error.Message;
                ButtonDownload.Content = "Download";
                Perform = (Perform == Jobs.InitializeTrackInfoFromTrackList) ? Jobs.NoTracklistFound : Perform;
            }
        }

        private TracksInfo? _TracksInfo { get; set; } = null;

        private readonly BackgroundWorker _Worker;

        private void MainWindow1_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridTrackInfo.Visibility = Visibility.Hidden;
            ButtonDownload.Visibility = Visibility.Hidden;
            // Shows only major and minor, e.g. "SoDA v1.4" for assembly version 1.4.0.0.
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            ProgressLabel.Content = $"SoDA v{version.Major}.{version.Minor}";
        }

        /// <summary>
        /// Job states run InitializeTrackInfo, then optionally NoTracklistFound and
        /// InitializeTrackInfoFromTrackList, then DownloadAndSplit, then Done.
        /// </summary>
        private enum Jobs
        {
            InitializeTrackInfo,
            DownloadAndSplit,
            NoTracklistFound,
            InitializeTrackInfoFromTrackList,
            Done
        }

        /// <summary>
        /// Handles the Click event of the ButtonDownload control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            // In Done the button closes the window. Otherwise it starts the split, and only once
            // track info exists. Disabling the button first stops a second click from calling
            // RunWorkerAsync while the worker is busy, which BackgroundWorker rejects with an
            // exception.
            if (Perform == Jobs.Done)
            {
                Close();
            }
            else
            {
                if (_TracksInfo is not null)
                {
                    ButtonDownload.IsEnabled = false;
                    ButtonDownload.Content = "Downloading/Splitting ...";
                    Perform = Jobs.DownloadAndSplit;
                    _Worker.RunWorkerAsync(_TracksInfo);
                }
            }
        }

        /// <summary>
        /// Starts as InitializeTrackInfo, so the first dropped text is taken as a URI.
        /// </summary>
        private Jobs Perform { get; set; } = Jobs.InitializeTrackInfo;

        private void _MainWindow1_Drop(object sender, DragEventArgs e)
        {
            // Dropped text is read as a URI while no track info is loaded, and as tracklist lines
            // after the first job found none. Drops in any other state, or while the worker is
            // busy, are ignored.
            if (Perform == Jobs.InitializeTrackInfo && !_Worker.IsBusy)
            {
                string? clip = e.Data.GetData("UnicodeText")?.ToString();
                if (Uri.TryCreate(clip, UriKind.Absolute, out Uri? uri))
                {
                    Perform = Jobs.InitializeTrackInfo;
                    _Worker.RunWorkerAsync(uri);
                    ButtonDownload.IsEnabled = false;
                }
            }
            else if (Perform == Jobs.NoTracklistFound && !_Worker.IsBusy && e.Data.GetDataPresent("UnicodeText"))
            {
                // Lines are split on CRLF with empty entries removed, so a blank line between
                // entries does not become a track.
                string[] list = e.Data.GetData("UnicodeText").ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                Perform = Jobs.InitializeTrackInfoFromTrackList;
                _Worker.RunWorkerAsync(list);
                ButtonDownload.IsEnabled = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MainWindow1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging anywhere on it with the left button.
            DragMove();
        }

        private void MainWindow1_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void MainWindow1_DragLeave(object sender, DragEventArgs e)
        {         
        }

        private void FadeOutAnimation_Completed(object sender, EventArgs e)
        {
            TextBlock1.Visibility = Visibility.Hidden;
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void DataGridTrackInfo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Refreshing re-reads every row, so values changed on the bound entries show in the
            // grid.
            DataGridTrackInfo.Items.Refresh();
        }

        private void DataGridTrackInfo_CellEditEnding(object? sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            // Queued so it runs after this event returns and the cell edit has ended. The row is
            // then committed and the grid refreshed, so the other cells show the edited values.
            Dispatcher.InvokeAsync(() =>
            {
                DataGridTrackInfo.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
                DataGridTrackInfo.Items.Refresh();
            });
        }
    }

    /// <summary>
    /// Parses one tracklist line. Every getter parses _Line again on each call; only the start and
    /// end times are cached in fields.
    /// </summary>
    public class TrackInfo
    {
        private TrackInfo()
        {
            _Line = string.Empty;
        }

        public TrackInfo(string line, int trackNumber) : this()
        {
            _Line = line;
            _TrackNumber = trackNumber;
        }

        public TrackInfo(string line) : this()
        {
            _Line = line;
        }

        /// <summary>
        /// True for two or three colon-separated integers, each from 0 to 59. "3:45" and "1:02:30"
        /// pass; "75:00" fails because 75 is above 59, and "3:45," fails because "45," does not
        /// parse.
        /// </summary>
        public static bool IsTimeCode(string test)
        {
            string[] splitted = test.Split(':');
            if (splitted.Length == 2 || splitted.Length == 3)
            {
                foreach (string part in splitted)
                {
                    if (!int.TryParse(part, out int val))
                    {
                        return false;
                    }
                    if (val < 0 || val > 59)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for an integer followed by one dot and nothing after it, like "07.". "7", "7.5" and
        /// "1:00." are all false.
        /// </summary>
        public static bool IsTrackNumber(string test)
        {
            string[] timeParts = test.Split(':');
            if (timeParts.Length > 1)
            {
                return false;
            }
            string[] splitted = test.Split('.');
            if (splitted.Length == 2)
            {
                if (int.TryParse(splitted[0], out int val))
                {
                    if (string.IsNullOrWhiteSpace(test.Split('.')[1]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries " - ", then em dash, then en dash, keeping the first that splits the line into
        /// exactly two parts; the artist is read from the left part.
        /// </summary>
        public string Artist()
        {
            string[] split = _Line.Split(" - ");
            if (split.Length != 2)
            {
                split = _Line.Split(" — ");
            }
            if (split.Length != 2)
            {
                split = _Line.Split(" – ");
            }
            if (split.Length == 2)
            {
                // With a time code on the left, tokens are split on " | " if present, else on
                // spaces, and time codes are dropped. "0:00 | Foo - Bar" gives "Foo".
                if (split[0].Contains(':'))
                {
                    string part = String.Empty;
                    string token = " ";
                    if (split[0].Contains(" | "))
                    {
                        token = " | ";
                    }

                    foreach (string sp in split[0].Split(token))
                    {
                        if (!IsTimeCode(sp))
                        {
                            part = String.Join(' ', part, sp);
                        }
                    }
                    return part.Trim();
                }
                // With no colon on the left, only track numbers can match, so they are dropped
                // from the spaced words. "01. Foo - Bar" gives "Foo".
                string[] splitted = split[0].Split(" ");
                string artist = string.Empty;
                foreach (string sp in splitted)
                {
                    if (IsTimeCode(sp))
                    {
                        continue;
                    }
                    if (!IsTrackNumber(sp))
                    {
                        artist = String.Join(' ', artist, sp);
                    }
                }
                return artist.Trim();
            }
            else if (split.Length == 3)
            {
                // split holds the en-dash result here, since each failed try replaces it, so this
                // three-part case comes only from " – ". The first part that is not a time code
                // wins: "0:00 – Foo – Bar" gives "Foo".
                foreach (string sp in split)
                {
                    if (!IsTimeCode(sp))
                    {
                        return sp.Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps space-separated tokens made of two or three colon-separated integers, without the
        /// 0 to 59 check of IsTimeCode. Exactly one such token must exist; with none or several, a
        /// non-blank line gives zero.
        /// </summary>
        public TimeSpan TimeCodeStart()
        {
            if (!string.IsNullOrWhiteSpace(_Line))
            {
                string[] split = _Line.Split(" ", StringSplitOptions.RemoveEmptyEntries);
                List<string> timeCodes = new();
                foreach (string part in split)
                {
                    if (part.Contains(':'))
                    {
                        bool ok = true;
                        string[] splitted = part.Split(":", StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2 || splitted.Length == 3)
                        {
                            foreach (string p in splitted)
                            {
                                if (!int.TryParse(p, out int val))
                                {
                                    ok = false;
                                    break;
                                }
                            }
                            if (ok)
                            {
                                timeCodes.Add(part);
                            }
                        }
                    }
                }
                if (timeCodes.Count == 1)
                {
                    string timeCode = timeCodes[0];
                    if(((timeCode.IndexOf(':') != -1) && (timeCode.IndexOf(':') == timeCode.LastIndexOf(':'))))
                    {
                        // A single colon means minutes:seconds; without this step, TimeSpan.Parse
                        // would read "12:34" as hours and minutes. Building a TimeSpan normalizes
                        // the value, so "75:10" becomes 01:15:10 before parsing. Three parts go
                        // straight to TimeSpan.Parse as hours:minutes:seconds.
                        timeCode = new TimeSpan(0, int.Parse(timeCode.Split(':')[0]), int.Parse(timeCode.Split(':')[1])).ToString();
                    }
                    _TimeCodeStart = TimeSpan.Parse(timeCode);
                    return _TimeCodeStart;
                }
            }
            else if (_TimeCodeStart != default)
            {
                // A blank line falls back to the start cached by an earlier call.
                return _TimeCodeStart;
            }
            else if (_TimeCode.IndexOf(':') != -1)
            {
                string timeCode = _TimeCode;
                if (((timeCode.IndexOf(':') != -1) && (timeCode.IndexOf(':') == timeCode.LastIndexOf(':'))))
                {
                    timeCode = $"00:{timeCode}";
                }
                _TimeCodeStart = TimeSpan.Parse(timeCode);
                return _TimeCodeStart;
            }
            return new TimeSpan();
        }

        /// <summary>
        /// Sets this track's end one second before the next track's start: 00:03:20 gives 00:03:19.
        /// A zero value is ignored and leaves the end unset.
        /// </summary>
        public void TimeCodeEnd(TimeSpan timeCodeNext)
        {
            if (timeCodeNext == default)
            {
                return;
            }
            _TimeCodeEnd = timeCodeNext.Subtract(new(0, 0, 1));
        }

        /// <summary>
        /// Throws while the end is still zero, so TimeCodeEnd(TimeSpan) must have been called with
        /// a non-zero start first.
        /// </summary>
        public TimeSpan TimeCodeEnd()
        {
            if(_TimeCodeEnd == default)
            {
                throw new Exception("_TimeCodeEnd wurde nicht initialisiert.");
            }
            return _TimeCodeEnd;
        }

        /// <summary>
        /// Text between the first and last double quote wins: 01. Foo "Bar Baz" 3:00 gives Bar Baz.
        /// </summary>
        public string Title()
        {
            int begin = _Line.IndexOf("\"");
            int end = _Line.LastIndexOf("\"");
            if (begin != -1 && end != -1 && (begin != end))
            {
                return _Line.Substring(begin, end - begin + 1).Trim('"');
            }

            // Otherwise the line is split on hyphen, bar and en-dash separators. Three parts with
            // a leading time code give the third, so "0:00 | Foo | Bar" gives "Bar"; three parts
            // without one keep that split and end with an empty result. Any count other than two
            // or three is split again on em dash.
            string[] split = _Line.Split(new string[] { " - ", " | ", " – " }, StringSplitOptions.RemoveEmptyEntries);
            if(split.Length == 3)
            {
                if(IsTimeCode(split[0]))
                {
                    return split[2].Trim();
                }
            }
            else if (split.Length != 2)
            {
                split = _Line.Split(" — ");
            }

            // A single part keeps every word that is neither a time code nor a track number, and a
            // number joined to the first word is removed. "01. 3:20 My Song" gives "My Song", and
            // "1.Intro" gives "Intro".
            if (split.Length == 1)
            {
                string[] words = split[0].Split(" ");
                string title = string.Empty;
                for (int i = 0; i < words.Length; i++)
                {
                    string e = words[i];
                    if (!IsTimeCode(e))
                    {
                        if(IsTrackNumber(e))
                        {
                            continue;
                        }
                        if(i == 0)
                        {
                            e = RemoveTrackNumber(e);
                        }
                        title = String.Join(' ', title, e);
                    }
                }
                return title.Trim();
            }
            else if (split.Length == 2)
            {

                // When the right side starts with a time code, the title comes from the left: "My
                // Song - 3:45" gives "My Song". Otherwise it comes from the right: "Band - Song
                // 3:45" gives "Song".
                string title = string.Empty;
                string[] words = split[1].Split(" ");
                if (IsTimeCode(words[0]))
                {
                    foreach (string e in split[0].Split(" "))
                    {
                        if (!IsTimeCode(e))
                        {
                            if (IsTrackNumber(e))
                            {
                                continue;
                            }
                            title = String.Join(' ', title, e);
                        }
                    }
                }
                else
                {
                    foreach (string e in words)
                    {
                        if (!IsTimeCode(e))
                        {
                            if (IsTrackNumber(e))
                            {
                                continue;
                            }
                            title = String.Join(' ', title, e);
                        }
                    }
                }
                return title.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops an integer prefix up to the first dot: "3.Intro" gives "Intro". "Mr.X" stays as it
        /// is, because "Mr" is not an integer.
        /// </summary>
        public static string RemoveTrackNumber(string element)
        {
            string[] splitted = element.Split('.');
            if (splitted.Length > 1)
            {
                int number = 0;
                if (int.TryParse(splitted[0], out number))
                {
                    return element.Substring(splitted[0].Length + 1).Trim();
                }
            }
            return element;
        }

        /// <summary>
        /// Characters invalid in file names are cut out, each piece is trimmed of spaces and dots,
        /// and the pieces are joined by spaces; the number is padded to two digits. Track 3 titled
        /// "AC/DC?" gives "03. AC DC" plus the extension, while 123 stays "123".
        /// </summary>
        public string Title(int trackNumber, string extension)
        {
            string[] invalidCharsClean = Title().Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < invalidCharsClean.Length; i++)
            {
                invalidCharsClean[i] = invalidCharsClean[i].Trim();
                invalidCharsClean[i] = invalidCharsClean[i].Trim('.');
            }
            string title = String.Join(" ", invalidCharsClean).Trim();
            return trackNumber.ToString().PadLeft(2, '0') + ". " + title + extension;
        }

        /// <summary>
        /// Tracks built without a number keep 0, so their names start with "00. ".
        /// </summary>
        public string FileName => Title(_TrackNumber, ".mp3");

        public int TrackNo => _TrackNumber;

        private readonly string _TimeCode;
        private TimeSpan _TimeCodeStart;
        private TimeSpan _TimeCodeEnd;

        private readonly string _Line;
        private readonly int _TrackNumber;
    }
}
