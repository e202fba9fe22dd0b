// Stand-in for the outside extended WPF toolkit (assembly WPFToolkit.Extended), which the panel's
// device window names by assembly. Only the ColorPicker members that telsaVan uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        // The channels of SelectedColor.
        public byte A { get { return SelectedColor.A; } set { var c = SelectedColor; c.A = value; SelectedColor = c; } }
        public byte R { get { return SelectedColor.R; } set { var c = SelectedColor; c.R = value; SelectedColor = c; } }
        public byte G { get { return SelectedColor.G; } set { var c = SelectedColor; c.G = value; SelectedColor = c; } }
        public byte B { get { return SelectedColor.B; } set { var c = SelectedColor; c.B = value; SelectedColor = c; } }
    }
}
