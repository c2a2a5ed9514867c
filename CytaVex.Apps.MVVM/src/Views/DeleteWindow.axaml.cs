using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// A modal delete confirmation over the main window; <c>ShowDialog&lt;DeleteWindowViewModel&gt;</c>
/// returns its view model, null when the window was closed another way.
/// </summary>
public partial class DeleteWindow : Window
{
    public DeleteWindow()
    {
        AvaloniaXamlLoader.Load(this);
        var localizer = LanguageLocalizer.Instance;
        this.FindControl<Button>("CancelButton")!.Content = localizer["Cancel"];
        this.FindControl<Button>("DeleteButton")!.Content = localizer["Delete"];
        this.FindControl<Button>("CloseButton")!.Content = localizer["Close"];
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is DeleteWindowViewModel viewModel)
            viewModel.CloseRequested += (_, result) => Close(result);
    }
}
