// Stand-in for MaterialDesignThemes' PackIcon, which no package registry here serves: instead of the
// icon it shows its kind's name as text. Only the members that the program calls.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Cancel,
        Download,
        Stop
    }

    public class PackIcon : TextBlock
    {
        static PackIcon()
        {
            // A name is wider than an icon, so the width that callers give the icon is ignored.
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(double.NaN, null, (element, value) => double.NaN));
        }

        private PackIconKind _kind;

        public PackIconKind Kind
        {
            get { return _kind; }
            set
            {
                _kind = value;
                Text = value.ToString();
            }
        }
    }
}
