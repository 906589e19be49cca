/*
 * Drives one list entry's UI for downloading a single video: it owns a Downloader, exposes its
 * metadata, streams and tags as bindable properties, and moves through WorkState values as work
 * proceeds. Each constructor sets Initializing, waits for the Downloader to load, then sets Ready,
 * guesses artist and title from the video title and may start at once. Download fetches audio, or
 * video and audio together, then hands off to Convert or Muxe, which check that the state is still
 * Downloading so a cancelled run stops there. Setting CurrentState refreshes status text, icon and
 * visibility; the RequestDelete, RequestEdit and RequestExpand states change no status text and
 * are only announced through the property change.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using YourTube.Downloader;
using YourTube.Helpers;
using YouTubeExplode;
using YouTubeExplode.Models;
using YouTubeExplode.Models.MediaStreams;

namespace YourTube.Downloader
{
    public class DownloaderViewModel : ObservableObject
    {
        public string PlaylistID { get; }
        /// <summary>
        /// True only when the playlist constructor was given a non-empty playlist ID.
        /// </summary>
        public bool HasPlaylistID => !String.IsNullOrEmpty(PlaylistID);

        /// <summary>
        /// Each read creates a new command whose action re-announces the three visibility
        /// properties.
        /// </summary>
        public ICommand VisibilityCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    RaiseVisibilityChanges();
                });
            }
        }

        public Downloader Worker { get; private set; }

        private WorkState _currentState;

        /// <summary>
        /// Writing any value, even the current one, raises change notices for the state, the icon
        /// and all visibility properties before the switch updates the status text.
        /// </summary>
        public WorkState CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                RaisePropertyChanged("CurrentState");
                RaisePropertyChanged("WorkStateIcon");

                RaiseVisibilityChanges();

                switch (value)
                {
                    // Worker must already be set, as every constructor does before assigning this
                    // state.
                    case WorkState.Initializing:
                        IndeterminateProgress = true;
                        PrimaryStatusText = "Loading " + Worker.VideoID;
                        SecondaryStatusText = "Initializing...";
                        break;
                    case WorkState.Ready:
                        IndeterminateProgress = false;
                        // Stream lists, duration and thumbnail only exist after initialization, so
                        // their bindings are refreshed here.
                        RaiseVideoInfoChanges();
                        PrimaryStatusText = Worker.VideoInfo.Title;
                        // Sum of the highest-quality video and highest-bitrate audio sizes in MiB
                        // (1048576 bytes), truncated by integer division, e.g. 30,000,000 +
                        // 4,000,000 bytes shows "~32 MiB".
                        SecondaryStatusText = $"~{(Worker.HighVideoStream.Size + Worker.HighAudioStream.Size)/1048576} MiB";
                        break;
                    case WorkState.Downloading:
                        PrimaryStatusText = Worker.VideoInfo.Title;
                        break;
                    case WorkState.Converting:
                        PrimaryStatusText = Worker.VideoInfo.Title;
                        // Resets the second bar and label used by the audio half of a video
                        // download, so only the primary bar shows conversion or mux progress.
                        SecondaryProgress = 0;
                        TertiaryStatusText = "";
                        break;
                    case WorkState.Cancelled:
                        IndeterminateProgress = false;
                        SecondaryStatusText = "Cancelled";
                        break;
                    case WorkState.Completed:
                        PrimaryStatusText = Worker.VideoInfo.Title;
                        SecondaryStatusText = "Complete!";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// When true, Download fetches video plus audio and muxes them; when false it fetches audio
        /// only and converts it.
        /// </summary>
        private bool _downloadVideo;

        public bool DownloadVideo
        {
            get { return _downloadVideo; }
            set
            {
                _downloadVideo = value;
                RaisePropertyChanged("DownloadVideo");
                // Both edit panels depend on this flag, so they are refreshed with it.
                RaisePropertyChanged("AudioEditVisibility");
                RaisePropertyChanged("VideoEditVisibility");
            }
        }

        /// <summary>
        /// The status area shows in every state except Ready, where one of the two edit panels
        /// shows instead, chosen by DownloadVideo.
        /// </summary>
        public Visibility StatusVisibility => CurrentState != WorkState.Ready ? Visibility.Visible : Visibility.Hidden;

        public Visibility AudioEditVisibility => (CurrentState == WorkState.Ready && !DownloadVideo) ? Visibility.Visible : Visibility.Hidden;

        public Visibility VideoEditVisibility => (CurrentState == WorkState.Ready && DownloadVideo) ? Visibility.Visible : Visibility.Hidden;
     
        public void RaiseVisibilityChanges()
        {
            RaisePropertyChanged("StatusVisibility");
            RaisePropertyChanged("AudioEditVisibility");
            RaisePropertyChanged("VideoEditVisibility");
        }

        private string _primaryStatusText;

        public string PrimaryStatusText
        {
            get { return _primaryStatusText; }
            set
            {
                _primaryStatusText = value;
                RaisePropertyChanged("PrimaryStatusText");
            }
        }

        private string _secondaryStatusText;

        public string SecondaryStatusText
        {
            get { return _secondaryStatusText; }
            set
            {
                _secondaryStatusText = value;
                RaisePropertyChanged("SecondaryStatusText");
            }
        }

        private string _tertiaryStatusText;

        public string TertiaryStatusText
        {
            get { return _tertiaryStatusText; }
            set
            {
                _tertiaryStatusText = value;
                RaisePropertyChanged("TertiaryStatusText");
            }
        }

        private bool _indeterminateProgress;

        public bool IndeterminateProgress
        {
            get { return _indeterminateProgress; }
            set
            {
                _indeterminateProgress = value;
                RaisePropertyChanged("IndeterminateProgress");
            }
        }

        /// <summary>
        /// Percent from 0 to 100, fed by the download, conversion and mux progress callbacks.
        /// </summary>
        private int _primaryProgress;

        public int PrimaryProgress
        {
            get { return _primaryProgress; }
            set
            {
                _primaryProgress = value;
                RaisePropertyChanged("PrimaryProgress");
            }
        }

        /// <summary>
        /// Percent of the audio download while video and audio are fetched together.
        /// </summary>
        private int _secondaryProgress;

        public int SecondaryProgress
        {
            get { return _secondaryProgress; }
            set
            {
                _secondaryProgress = value;
                RaisePropertyChanged("SecondaryProgress");
            }
        }

        /// <summary>
        /// Read only when video is downloaded; null falls back to the highest-bitrate audio stream.
        /// </summary>
        public AudioStreamInfo SelectedAudioStream { get; set; }

        /// <summary>
        /// Null falls back to the highest-quality video stream.
        /// </summary>
        public VideoStreamInfo SelectedVideoStream { get; set; }

        /// <summary>
        /// Null until the Worker has loaded its stream list.
        /// </summary>
        public IReadOnlyList<AudioStreamInfo> AudioStreams => Worker.VideoStreams?.Audio;

        public IReadOnlyList<VideoStreamInfo> VideoStreams => Worker.VideoStreams?.Video;

        public TimeSpan? Duration => Worker.VideoInfo?.Duration;

        public string ThumbnailUrl => Worker.VideoInfo?.Thumbnails.LowResUrl;

        private void RaiseVideoInfoChanges()
        {
            RaisePropertyChanged("AudioStreams");
            RaisePropertyChanged("VideoStreams");
            RaisePropertyChanged("Duration");
            RaisePropertyChanged("ThumbnailUrl");
        }

        /// <summary>
        /// The tag properties read and write Worker.AudioTags directly, so edits here change the
        /// audio file name and the tags written after conversion.
        /// </summary>
        public string AlbumTag {
            get { return Worker.AudioTags.Album; }
            set {
                Worker.AudioTags.Album = value;
                RaisePropertyChanged("AlbumTag");
            }
        }

        public string AlbumArtistTag
        {
            get { return Worker.AudioTags.AlbumArtist; }
            set
            {
                Worker.AudioTags.AlbumArtist = value;
                RaisePropertyChanged("AlbumArtistTag");
            }
        }

        public string ArtistTag
        {
            get { return Worker.AudioTags.Artist; }
            set
            {
                Worker.AudioTags.Artist = value;
                RaisePropertyChanged("ArtistTag");
            }
        }

        public string GenreTag
        {
            get { return Worker.AudioTags.Genre; }
            set
            {
                Worker.AudioTags.Genre = value;
                RaisePropertyChanged("GenreTag");
            }
        }

        public string TitleTag
        {
            get { return Worker.AudioTags.Title; }
            set
            {
                Worker.AudioTags.Title = value;
                RaisePropertyChanged("TitleTag");
            }
        }

        /// <summary>
        /// Null or 0 leaves the file name alone, since the name builder only uses values above
        /// zero.
        /// </summary>
        public uint? TrackTag
        {
            get { return Worker.AudioTags.Track; }
            set
            {
                Worker.AudioTags.Track = value;
                RaisePropertyChanged("TrackTag");
            }
        }

        public uint? TrackCountTag
        {
            get { return Worker.AudioTags.TrackCount; }
            set
            {
                Worker.AudioTags.TrackCount = value;
                RaisePropertyChanged("TrackCountTag");
            }
        }

        public uint? YearTag
        {
            get { return Worker.AudioTags.Year; }
            set
            {
                Worker.AudioTags.Year = value;
                RaisePropertyChanged("YearTag");
            }
        }

        /// <summary>
        /// A new icon is built on every read; its kind matches what WorkStateCommand does in the
        /// same state.
        /// </summary>
        public PackIcon WorkStateIcon
        {
            get
            {
                switch (CurrentState)
                {
                    case WorkState.Initializing:
                    case WorkState.Completed:
                    case WorkState.Cancelled:
                        return new PackIcon { Kind = PackIconKind.Cancel, Height = 20, Width = 20 };
                    case WorkState.Ready:
                    case WorkState.RequestEdit:
                        return new PackIcon { Kind = PackIconKind.Download, Height = 20, Width = 20 };
                    case WorkState.Downloading:
                    case WorkState.Converting:
                        return new PackIcon { Kind = PackIconKind.Stop, Height = 20, Width = 20 };
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Ready starts a download, Downloading or Converting cancels, and a finished, cancelled or
        /// still-loading item asks to be removed; the Request states do nothing.
        /// </summary>
        public ICommand WorkStateCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    switch (CurrentState)
                    {
                        case WorkState.Ready:
                            Download();
                            break;
                        case WorkState.Downloading:
                        case WorkState.Converting:
                            Cancel();
                            break;
                        case WorkState.Completed:
                        case WorkState.Cancelled:
                        case WorkState.Initializing:
                            CurrentState = WorkState.RequestDelete;
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Tag editing is offered only for audio-only items that are ready.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    if (CurrentState == WorkState.Ready && !DownloadVideo)
                        CurrentState = WorkState.RequestEdit;
                });
            }
        }

        public ICommand OpenInExplorerCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    // Null before any download and empty after muxing, so only downloaded or
                    // converted audio can be shown in Explorer.
                    if (!String.IsNullOrEmpty(Worker.AudioFilePath))
                    {
                        // The /select switch makes Explorer open the folder with the file
                        // highlighted.
                        string arg = "/select, \"" + Worker.AudioFilePath + "\"";
                        Process.Start("explorer.exe", arg);
                    }
                });
            }
        }

        public ICommand OpenInYouTubeCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    if (Worker.VideoInfo != null)
                        Process.Start(Worker.VideoInfo.GetUrl());
                });
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    // Cancels any running work before asking for removal.
                    Cancel();
                    CurrentState = WorkState.RequestDelete;
                });
            }
        }

        public ICommand PlaylistCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    CurrentState = WorkState.RequestExpand;
                });
            }
        }

        /// <summary>
        /// Worker is created first because the CurrentState setter and the tag properties read it.
        /// </summary>
        public DownloaderViewModel(string videoId, bool downloadVideo, string playlistId = null)
        {
            Worker = new Downloader(videoId);

            PlaylistID = playlistId;
            // Announced by hand because PlaylistID is get-only and has no notifying setter.
            RaisePropertyChanged("HasPlaylistID");

            DownloadVideo = downloadVideo;

            CurrentState = WorkState.Initializing;
            InitializeAsync();
        }

        public DownloaderViewModel(Video videoInfo, bool downloadVideo)
        {
            Worker = new Downloader(videoInfo);

            DownloadVideo = downloadVideo;

            CurrentState = WorkState.Initializing;
            InitializeAsync();
        }

        public DownloaderViewModel(Video videoInfo, bool downloadVideo, uint? trackNum, uint? trackCount)
        {
            Worker = new Downloader(videoInfo);

            // Track values go into Worker.AudioTags before initialization, so they are in place
            // whenever a file name is built.
            TrackTag = trackNum;
            TrackCountTag = trackCount;

            DownloadVideo = downloadVideo;

            CurrentState = WorkState.Initializing;
            InitializeAsync();
        }

        /// <summary>
        /// async void so the constructors can start it without awaiting; initialization exceptions
        /// are caught here because no caller could observe them.
        /// </summary>
        private async void InitializeAsync()
        {
            try
            {
                await Worker.Initialization;
            }
            catch (Exception ex)
            {
                // The error message replaces the loading text; Cancel then sets Cancelled, which
                // writes "Cancelled" to the secondary line.
                PrimaryStatusText = ex.Message;
                Cancel();
                return;
            }

            // With AutoStart the download begins straight away, using the tags just guessed from
            // the title.
            CurrentState = WorkState.Ready;
            ParseVideoTitle();
            if (Properties.Settings.Default.AutoStart)
                Download();
        }

        /// <summary>
        /// Splits at the first hyphen, e.g. "Band - Song - Live" gives artist "Band" and title
        /// "Song - Live"; with no hyphen the whole text becomes the title and the artist stays as
        /// it was.
        /// </summary>
        private void ParseVideoTitle()
        {
            var title = Worker.VideoInfo.Title;
            if (title.Contains("-"))
            {
                ArtistTag = title.Substring(0,title.IndexOf('-')).Trim();
                TitleTag = title.Substring(title.IndexOf('-') + 1).Trim();
            }
            else
            {
                TitleTag = title;
            }
        }

        /// <summary>
        /// The Progress objects are created on the calling thread and capture its synchronization
        /// context, so their callbacks update bound properties there.
        /// </summary>
        public async void Download()
        {
            try
            {
                CurrentState = WorkState.Downloading;

                if (DownloadVideo)
                {
                    // Video and audio downloads start together; the video percent fills the
                    // primary bar and the audio percent the secondary one, e.g. p = 0.456 shows
                    // 45%.
                    var videoTask = Worker.DownloadVideoAsync(new Progress<double>(p =>
                    {
                        PrimaryProgress = (int)(p*100);
                        SecondaryStatusText = $"Video: {(int)(p * 100)}%";
                    }), SelectedVideoStream ?? Worker.HighVideoStream);

                    var audioTask = Worker.DownloadAudioAsync(new Progress<double>(p =>
                    {
                        SecondaryProgress = (int)(p * 100);
                        TertiaryStatusText = $"Audio: {(int)(p * 100)}%";
                    }), SelectedAudioStream ?? Worker.HighAudioStream);

                    // Both tasks are awaited before muxing, since Muxe needs both file paths.
                    await videoTask;
                    await audioTask;

                    Muxe();
                }
                else
                {
                    // Audio-only items take the highest-bitrate stream through the overload
                    // without a stream argument.
                    await Worker.DownloadAudioAsync(new Progress<double>(p =>
                    {
                        PrimaryProgress = (int)(p * 100);
                        SecondaryStatusText = $"Downloading: {(int)(p * 100)}%";
                    }));

                    // Called without await; a download cancelled and absorbed by Downloader leaves
                    // the state at Cancelled, so Convert does nothing.
                    Convert();
                }
            }
            catch (Exception)
            {
                // Any download error, after Downloader has shown it, ends the item as Cancelled.
                Cancel();
            }
        }

        private async void Muxe()
        {
            // Skips muxing when Cancel moved the state away from Downloading while the downloads
            // ran.
            if (CurrentState == WorkState.Downloading)
            {
                try
                {
                    CurrentState = WorkState.Converting;
                    await Worker.MuxeAudioVideoStreams(new Progress<double?>(p =>
                    {
                        // The bar rounds up while the text truncates, e.g. p = 0.4512 sets the bar
                        // to 46 and the text to 45%.
                        PrimaryProgress = (int)Math.Ceiling((decimal)p*100);
                        SecondaryStatusText = $"Muxing: {(int)(p*100)}%";
                    }));
                    CurrentState = WorkState.Completed;
                    // With AutoRemove, Completed is set and then at once replaced by a removal
                    // request.
                    if (Properties.Settings.Default.AutoRemove) CurrentState = WorkState.RequestDelete;
                }
                catch (Exception)
                {
                    Cancel();
                }
            }
        }

        private async void Convert()
        {
            if (CurrentState == WorkState.Downloading)
            {
                try
                {
                    CurrentState = WorkState.Converting;
                    await Worker.ConvertAudioAsync(new Progress<double?>(p =>
                    {
                        PrimaryProgress = (int)Math.Ceiling((decimal)p*100);
                        SecondaryStatusText = $"Converting: {(int)(p*100)}%";
                    }));
                    CurrentState = WorkState.Completed;
                    if (Properties.Settings.Default.AutoRemove) CurrentState = WorkState.RequestDelete;
                }
                catch (Exception)
                {
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Stops Worker's downloads and FFmpeg first, then shows Cancelled; also the error path for
        /// initialization, download, conversion and muxing.
        /// </summary>
        public void Cancel()
        {
            Worker.Cancel();
            CurrentState = WorkState.Cancelled;
        }
    }
}
