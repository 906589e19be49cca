// Stand-in for EmergenceGuardian.FFmpeg, which no package registry here serves: runs the ffmpeg
// program found on PATH. Only the members that the program calls.
using System;
using System.Diagnostics;

namespace EmergenceGuardian.FFmpeg
{
    /// <summary>
    /// The stream of ffmpeg whose lines DataReceived passes on.
    /// </summary>
    public enum ProcessOutput
    {
        Output,
        Error
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; }

        public DataReceivedEventArgs(string data)
        {
            Data = data;
        }
    }

    public class FFmpegProcess
    {
        private Process _process;

        private bool _cancelled;

        /// <summary>
        /// Raised after a run that ends well, before RunFFmpeg returns.
        /// </summary>
        public event EventHandler Completed;

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Runs ffmpeg with the arguments, without asking and overwriting its output, and returns when
        /// it ends.
        /// </summary>
        public void RunFFmpeg(string arguments, ProcessOutput output)
        {
            var info = new ProcessStartInfo("ffmpeg", "-y -nostdin " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = output == ProcessOutput.Output,
                RedirectStandardError = output == ProcessOutput.Error
            };

            _cancelled = false;
            using (_process = Process.Start(info))
            {
                var reader = output == ProcessOutput.Output ? _process.StandardOutput : _process.StandardError;
                string line;
                while ((line = reader.ReadLine()) != null)
                    DataReceived?.Invoke(this, new DataReceivedEventArgs(line));

                _process.WaitForExit();
                if (_process.ExitCode == 0 && !_cancelled)
                    Completed?.Invoke(this, EventArgs.Empty);
            }
            _process = null;
        }

        /// <summary>
        /// Kills a run in progress, which then raises no Completed.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
            try
            {
                _process?.Kill();
            }
            catch (InvalidOperationException)
            {
                // The run ended meanwhile.
            }
        }
    }
}
