/*
 * Saves the user's settings when the application exits, through the exit handler.
 */
using System.Windows;

namespace YourTube
{
    public partial class App : Application
    {
        private void OnExit(object sender, ExitEventArgs e)
        {
            YourTube.Properties.Settings.Default.Save();
        }
    }
}
