using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Controls.ViewModels;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// A modal message over the main window; closes when its view model asks.
/// </summary>
public partial class AlertWindow : Window
{
    public AlertWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is AlertWindowViewModel viewModel)
            viewModel.CloseRequested += (_, _) => Close();
    }
}
