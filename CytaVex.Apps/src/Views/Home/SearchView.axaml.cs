/*
 * Avalonia user control whose layout is defined in paired markup.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Views.Home
{
    public partial class SearchView : UserControl
    {
        public SearchView()
        {
            // Builds the child controls from that markup.
            InitializeComponent();
        }
    }
}
