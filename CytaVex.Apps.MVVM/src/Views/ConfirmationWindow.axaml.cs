using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Controls.ViewModels;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// A modal question over the main window. <c>ShowDialog&lt;ConfirmationViewModel&gt;</c> returns the
/// view model when the user confirmed, null when the window was cancelled or closed.
/// </summary>
public partial class ConfirmationWindow : Window
{
    public ConfirmationWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is ConfirmationViewModel viewModel)
            viewModel.CloseRequested += (_, result) => Close(result);
    }
}
