/*
 * A Border-derived view whose only code loads its markup in the constructor.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddEditProfessionView : Border
{
    public AddEditProfessionView()
    {
        InitializeComponent();
    }
}
