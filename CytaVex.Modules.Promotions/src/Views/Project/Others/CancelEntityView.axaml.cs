/*
 * Avalonia Border view whose constructor loads its content from the paired XAML markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Promotions.Views.Project.Others;

public partial class CancelEntityView : Border
{
    public CancelEntityView()
    {
        InitializeComponent();
    }
}
