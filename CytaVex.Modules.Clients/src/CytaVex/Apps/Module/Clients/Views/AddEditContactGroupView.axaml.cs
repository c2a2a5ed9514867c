/*
 * Avalonia view whose root is a Border; the constructor loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddEditContactGroupView : Border
{
    public AddEditContactGroupView()
    {
        InitializeComponent();
    }
}
