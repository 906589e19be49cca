using System.IO;

namespace YourTube
{
    public static class StringExtensions
    {
        /// <summary>
        /// Each character that a file name may not hold becomes replacement.
        /// </summary>
        public static string ReplaceBadFileNameChars(this string fileName, string replacement)
        {
            return string.Join(replacement, fileName.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// The first free name "name (1).ext", "name (2).ext", … beside the taken one.
        /// </summary>
        public static string IncrementFileName(this string filePath)
        {
            var folder = Path.GetDirectoryName(filePath);
            var name = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);
            for (var i = 1; ; i++)
            {
                var path = Path.Combine(folder, $"{name} ({i}){extension}");
                if (!File.Exists(path)) return path;
            }
        }
    }
}
