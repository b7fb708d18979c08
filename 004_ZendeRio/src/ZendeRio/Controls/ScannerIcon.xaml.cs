/*
 * Code-behind for an icon user control; it only loads its XAML.
 */
using Microsoft.UI.Xaml.Controls;

namespace ZendeRio.Controls
{
    public sealed partial class ScannerIcon : UserControl
    {
        public ScannerIcon()
        {
            InitializeComponent();
        }
    }
}
