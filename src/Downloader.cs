/*
 * Fetches a YouTube video's metadata and media stream list, downloads chosen audio and video
 * streams into the configured output folder, then runs FFmpeg either to re-encode the audio alone
 * or to mux audio and video into one file. Construction starts loading at once and exposes that
 * work as Initialization, which must finish before HighAudioStream, HighVideoStream or the
 * download methods have streams to use. Each download writes to a ".part" file and renames it on
 * success. Conversion and muxing read the paths those downloads stored in AudioFilePath and
 * VideoFilePath, so a download must run first. One cancellation source and one FFmpeg process are
 * shared by every operation of an instance.
 */
using EmergenceGuardian.FFmpeg;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using YouTubeExplode;
using YouTubeExplode.Models;
using YouTubeExplode.Models.MediaStreams;

namespace YourTube.Downloader
{
    public class Downloader
    {
        /// <summary>
        /// Final path of the downloaded audio; ConvertAudioAsync replaces it with the converted
        /// file, and MuxeAudioVideoStreams sets it to an empty string once the audio has been
        /// merged.
        /// </summary>
        public string AudioFilePath { get; private set; }

        /// <summary>
        /// Null until initialization has filled VideoStreams, since the null-conditional skips the
        /// whole chain.
        /// </summary>
        public AudioStreamInfo HighAudioStream => VideoStreams?.Audio.WithHighestBitrate();

        public string VideoFilePath { get; private set; }

        public VideoStreamInfo HighVideoStream => VideoStreams?.Video.WithHighestVideoQuality();

        public string VideoID { get; private set; }

        public Video VideoInfo { get; private set; }

        public MediaStreamInfoSet VideoStreams { get; private set; }

        /// <summary>
        /// Set by both constructors; awaiting it rethrows any failure from loading the metadata or
        /// the stream list.
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// Tag values used to build the audio file name and written into the converted file; the
        /// view model edits them through its tag properties.
        /// </summary>
        public AudioTags AudioTags { get; set; } = new AudioTags();

        private readonly YouTubeClient Client = new YouTubeClient();

        /// <summary>
        /// Never replaced, so after Cancel every later download started on this instance gets an
        /// already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource Source = new CancellationTokenSource();

        private readonly FFmpegProcess FFmpeg = new FFmpegProcess();

        public Downloader(string videoId)
        {
            VideoID = videoId;

            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Reuses metadata already fetched elsewhere, so initialization only has to load the stream
        /// list.
        /// </summary>
        public Downloader(Video videoInfo)
        {
            VideoID = videoInfo.Id;
            VideoInfo = videoInfo;

            Initialization = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            // The stream-list request starts before the metadata await so the two requests
            // overlap; it is awaited only after the optional metadata fetch.
            var streamTask = Client.GetVideoMediaStreamInfosAsync(VideoID).ConfigureAwait(false);
            if (VideoInfo == null)
            {
                VideoInfo = await Client.GetVideoAsync(VideoID).ConfigureAwait(false);
            }
            VideoStreams = await streamTask;
        }

        /// <summary>
        /// Builds the audio name from the artist and title tags, e.g. Artist "Foo" and Title "Bar"
        /// give "Foo - Bar" before ReplaceBadFileNameChars runs, then adds the extension of the
        /// stream's container.
        /// </summary>
        private string GenerateAudioFilePath(AudioStreamInfo stream)
        {
            var file = "[artist] - [title]";

            if (AudioTags.Album != null) file = file.Replace("[album]", AudioTags.Album);
            if (AudioTags.AlbumArtist != null) file = file.Replace("[albumartist]", AudioTags.AlbumArtist);
            if (AudioTags.Artist != null) file = file.Replace("[artist]", AudioTags.Artist);
            if (AudioTags.Genre != null) file = file.Replace("[genre]", AudioTags.Genre);
            if (AudioTags.Title != null) file = file.Replace("[title]", AudioTags.Title);
            if (AudioTags.Track > 0) file = file.Replace("[track]", AudioTags.Track.ToString());
            if (AudioTags.TrackCount > 0) file = file.Replace("[trackcount]", AudioTags.TrackCount.ToString());
            if (AudioTags.Year > 0) file = file.Replace("[year]", AudioTags.Year.ToString());

            var outputFolder = Properties.Settings.Default.OutputFolder;
            var outputFileName = file.ReplaceBadFileNameChars("_");
            var outputExtension = stream.Container.GetFileExtension();
            var filePath = Path.Combine(outputFolder, outputFileName+"."+outputExtension);

            // With Overwrite on, an existing file keeps its name here and is deleted just before
            // the finished download is moved into place.
            if (File.Exists(filePath) && !Properties.Settings.Default.Overwrite)
                filePath = filePath.IncrementFileName();

            return filePath;
        }

        /// <summary>
        /// Video names put the video ID before the title, as "{ID} - {title}.{extension}", so two
        /// videos with the same title get different names.
        /// </summary>
        private string GenerateVideoFilePath(VideoStreamInfo stream)
        {
            var outputFolder = Properties.Settings.Default.OutputFolder;
            var outputFileName = VideoInfo.Title.ReplaceBadFileNameChars("_");
            var outputExtension = stream.Container.GetFileExtension();
            var filePath = Path.Combine(outputFolder, $"{VideoID} - {outputFileName}.{outputExtension}");

            if (File.Exists(filePath) && !Properties.Settings.Default.Overwrite)
                filePath = filePath.IncrementFileName();

            return filePath;
        }

        /// <summary>
        /// Temporary name for the video while it is muxed: a random name in the output folder, so
        /// the muxed output can take the original name even when its extension equals the input's.
        /// </summary>
        private string GenerateTempVideoFilePath()
        {
            var outputFolder = Properties.Settings.Default.OutputFolder;
            var outputFileName = Path.GetRandomFileName();
            var outputExtension = VideoStreams.Video.WithHighestVideoQuality().Container.GetFileExtension();
            return Path.Combine(outputFolder, $"{outputFileName}.{outputExtension}");
        }

        /// <summary>
        /// Stops any running FFmpeg process and cancels the shared token, which ends a running
        /// audio download and video download alike.
        /// </summary>
        public void Cancel()
        {
            FFmpeg.Cancel();
            Source.Cancel();
        }

        public async Task DownloadAudioAsync(IProgress<double> progressHandler)
        {
            await DownloadAudioAsync(progressHandler, HighAudioStream);
        }

        /// <summary>
        /// Downloads into "&lt;path&gt;.part" and renames only after the stream completes, so a
        /// finished name never refers to a partial file.
        /// </summary>
        public async Task DownloadAudioAsync(IProgress<double> progressHandler, AudioStreamInfo stream)
        {
            try
            {
                AudioFilePath = GenerateAudioFilePath(stream);

                using (var outputStream = new FileStream(AudioFilePath+".part", FileMode.Create, FileAccess.ReadWrite))
                {
                    await Client.DownloadMediaStreamAsync(stream, outputStream, progressHandler, Source.Token).ConfigureAwait(false);
                }

                // File.Move fails when the destination exists, so the overwrite case removes the
                // old file first; without Overwrite the path was already made unique when it was
                // generated.
                if (Properties.Settings.Default.Overwrite) File.Delete(AudioFilePath);
                File.Move(AudioFilePath+".part", AudioFilePath);
            }
            catch (TaskCanceledException)
            {
                // Only cancellation removes the partial file; other errors show a message, leave
                // the ".part" file, and reach the caller.
                File.Delete(AudioFilePath+".part");
            }
            catch (Exception ex)
            {
                // The error is shown here and then rethrown, so the view model's catch also runs
                // and cancels the item.
                MessageBox.Show(ex.Message, " Audio Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        public async Task DownloadVideoAsync(IProgress<double> progressHandler)
        {
            await DownloadVideoAsync(progressHandler, HighVideoStream);
        }

        /// <summary>
        /// Same ".part"-then-rename flow as the audio download, storing the result in VideoFilePath
        /// for muxing.
        /// </summary>
        public async Task DownloadVideoAsync(IProgress<double> progressHandler, VideoStreamInfo stream)
        {
            try
            {
                VideoFilePath = GenerateVideoFilePath(stream);

                using (var outputStream = new FileStream(VideoFilePath+".part", FileMode.Create, FileAccess.ReadWrite))
                {
                    await Client.DownloadMediaStreamAsync(stream, outputStream, progressHandler, Source.Token).ConfigureAwait(false);
                }

                if (Properties.Settings.Default.Overwrite) File.Delete(VideoFilePath);
                File.Move(VideoFilePath+".part", VideoFilePath);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is absorbed and the task completes normally; the view model relies
                // on its state no longer being Downloading to skip the next step.
                File.Delete(VideoFilePath+".part");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, " Video Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Re-encodes the downloaded audio at 128 kbit/s into the configured audio extension on a
        /// thread-pool thread.
        /// </summary>
        public async Task ConvertAudioAsync(IProgress<double?> progressHandler)
        {
            try
            {
                await Task.Run(() =>
                {
                    var input = AudioFilePath;
                    // The output keeps the audio path and swaps its extension, e.g. "Foo -
                    // Bar.webm" with the setting "mp3" becomes "Foo - Bar.mp3".
                    var output = Path.ChangeExtension(input, "." + Properties.Settings.Default.AudioOutputExtension);
                    if (File.Exists(output) && !Properties.Settings.Default.Overwrite) output = output.IncrementFileName();
                    TimeSpan? duration = null;

                    // On success the stored path moves to the new file, the source is deleted and
                    // the tags are written, in that order so Write targets the converted file.
                    FFmpeg.Completed += (s, e) =>
                    {
                        AudioFilePath = output;
                        File.Delete(input);
                        AudioTags.Write(AudioFilePath);
                    };

                    // FFmpeg writes its log to standard error, which is why RunFFmpeg is given
                    // ProcessOutput.Error; the Duration line precedes the time= lines and fixes
                    // the total used for progress.
                    FFmpeg.DataReceived += (s, e) =>
                    {
                        if (e.Data.Contains("Duration: "))
                        {
                            // Takes the 11 characters after "Duration: ", e.g. "00:03:25.40", and
                            // keeps the previous value when they do not parse.
                            if (TimeSpan.TryParse(e.Data.Substring(e.Data.IndexOf("Duration: ") + 10, 11).Trim(), out var parsed)) duration = parsed;
                        }

                        if (e.Data.Contains("time=") && duration.HasValue)
                        {
                            // Progress is time over duration, e.g. time=00:01:42.70 over
                            // 00:03:25.40 reports about 0.5. Lines with "time=" seen before the
                            // duration line, or with a time or duration of N/A, are ignored.
                            if (TimeSpan.TryParse(e.Data.Substring(e.Data.IndexOf("time=") + 5, 10).Trim(), out var time))
                                progressHandler.Report(time.TotalMilliseconds / duration?.TotalMilliseconds);
                        }
                    };

                    // Both paths are quoted so names containing spaces stay single arguments.
                    FFmpeg.RunFFmpeg($"-i \"{AudioFilePath}\" -ab 128k \"{output}\"", ProcessOutput.Error);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Conversion Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and expects both downloads to have finished and set
        /// AudioFilePath and VideoFilePath.
        /// </summary>
        public async Task MuxeAudioVideoStreams(IProgress<double?> progressHandler)
        {
            try
            {
                await Task.Run(() =>
                {
                    var audioInput = AudioFilePath;
                    // Same extension swap as ConvertAudioAsync.
                    var output = Path.ChangeExtension(VideoFilePath, "." + Properties.Settings.Default.VideoOutputExtension);

                    // The video is moved aside before the output name is checked, so an output
                    // equal to the old video path no longer counts as an existing file.
                    var videoInput = GenerateTempVideoFilePath();
                    File.Move(VideoFilePath, videoInput);
                    if (File.Exists(output) && !Properties.Settings.Default.Overwrite) output = output.IncrementFileName();

                    TimeSpan? duration = null;

                    // On success both inputs are deleted and AudioFilePath is cleared, which
                    // leaves the view model's Open in Explorer command with nothing to show.
                    FFmpeg.Completed += (s, e) =>
                    {
                        AudioFilePath = "";
                        File.Delete(audioInput);
                        File.Delete(videoInput);
                    };

                    FFmpeg.DataReceived += (s, e) =>
                    {
                        if (e.Data.Contains("Duration: "))
                        {
                            if (TimeSpan.TryParse(e.Data.Substring(e.Data.IndexOf("Duration: ") + 10, 11).Trim(), out var parsed)) duration = parsed;
                        }

                        if (e.Data.Contains("time=") && duration.HasValue)
                        {
                            if (TimeSpan.TryParse(e.Data.Substring(e.Data.IndexOf("time=") + 5, 10).Trim(), out var time))
                                progressHandler.Report(time.TotalMilliseconds / duration?.TotalMilliseconds);
                        }
                    };

                    // Audio is the first input and video the second; -c:v copy keeps the video
                    // data unchanged while the audio is re-encoded to AAC.
                    FFmpeg.RunFFmpeg($"-i \"{audioInput}\" -i \"{videoInput}\" -c:v copy -c:a aac -strict experimental \"{output}\"", ProcessOutput.Error);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Muxe Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }
    }
}
