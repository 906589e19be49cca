using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using YourTube.Downloader;
using YourTube.Helpers;
using YouTubeExplode;

namespace YourTube
{
    /// <summary>
    /// The main window's list: adds items by address and acts on the requests that the items signal
    /// through their CurrentState.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        public ObservableCollection<DownloaderViewModel> Items { get; } = new ObservableCollection<DownloaderViewModel>();

        private string _address;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                RaisePropertyChanged("Address");
            }
        }

        private bool _downloadVideo;

        /// <summary>
        /// Whether new items download the video too.
        /// </summary>
        public bool DownloadVideo
        {
            get { return _downloadVideo; }
            set
            {
                _downloadVideo = value;
                RaisePropertyChanged("DownloadVideo");
            }
        }

        private DownloaderViewModel _editedItem;

        /// <summary>
        /// The item in the tag editor panel, or null while the panel is closed.
        /// </summary>
        public DownloaderViewModel EditedItem
        {
            get { return _editedItem; }
            private set
            {
                _editedItem = value;
                RaisePropertyChanged("EditedItem");
                RaisePropertyChanged("IsEditing");
            }
        }

        public bool IsEditing => EditedItem != null;

        public ICommand AddCommand => new DelegateCommand(param => Add());

        public ICommand DoneCommand => new DelegateCommand(param =>
        {
            EditedItem.CurrentState = WorkState.Ready;
            EditedItem = null;
        });

        /// <summary>
        /// Takes a watch address (v=ID, youtu.be/ID) or a bare 11-character id, with the address's
        /// list=ID as the item's playlist. Text with no video id adds nothing.
        /// </summary>
        private void Add()
        {
            var text = (Address ?? "").Trim();
            var video = Regex.Match(text, @"(?:[?&]v=|youtu\.be/|^)([\w-]{11})(?![\w-])");
            if (!video.Success) return;

            var playlist = Regex.Match(text, @"[?&]list=([\w-]+)");
            Insert(Items.Count, new DownloaderViewModel(video.Groups[1].Value, DownloadVideo, playlist.Success ? playlist.Groups[1].Value : null));
            Address = "";
        }

        private void Insert(int index, DownloaderViewModel item)
        {
            item.PropertyChanged += OnItemChanged;
            Items.Insert(index, item);
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentState") return;

            var item = (DownloaderViewModel)sender;
            switch (item.CurrentState)
            {
                case WorkState.RequestDelete:
                    Items.Remove(item);
                    break;
                case WorkState.RequestEdit:
                    EditedItem = item;
                    break;
                case WorkState.RequestExpand:
                    Expand(item);
                    break;
            }
        }

        /// <summary>
        /// Replaces the item, in its place, by one item for each video of its playlist, tagged as
        /// tracks 1 to n of n. A playlist that can't be loaded cancels the item, as a failed load does.
        /// </summary>
        private async void Expand(DownloaderViewModel item)
        {
            try
            {
                var videos = (await new YouTubeClient().GetPlaylistAsync(item.PlaylistID)).Videos;
                var index = Items.IndexOf(item);
                // As with DeleteCommand, nothing of the replaced item goes on running.
                item.Worker.Cancel();
                Items.Remove(item);
                for (var i = 0; i < videos.Count; i++)
                    Insert(index + i, new DownloaderViewModel(videos[i], item.DownloadVideo, (uint)i + 1, (uint)videos.Count));
            }
            catch (Exception ex)
            {
                item.PrimaryStatusText = ex.Message;
                item.Cancel();
            }
        }
    }
}
