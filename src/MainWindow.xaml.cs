/*
 * Main window; InitializeComponent builds its content and bindings from its markup.
 */
using System.Windows;

namespace YourTube
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
