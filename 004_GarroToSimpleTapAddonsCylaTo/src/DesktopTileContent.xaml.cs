/*
 * Code-behind for the tile's user control; the constructor loads the XAML layout with its
 * background, logo, label and alarm elements.
 */
namespace GarroTo.SimpleTapAddons.CylaTo
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class DesktopTileContent : UserControl
    {
        public DesktopTileContent()
        {
            this.InitializeComponent();
        }
    }
}
