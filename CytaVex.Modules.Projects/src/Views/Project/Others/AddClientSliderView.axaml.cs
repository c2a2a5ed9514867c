/*
 * A Border subclass whose constructor loads its content from the paired XAML markup.
 */
using Avalonia.Controls;

namespace cytaVex.Modules.Projects.Views.Project.Others;

public partial class AddClientSliderView : Border
{
    public AddClientSliderView()
    {
        // Builds the child controls declared in that markup.
        InitializeComponent();
    }
}
