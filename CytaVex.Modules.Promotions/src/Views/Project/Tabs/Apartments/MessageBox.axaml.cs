/*
 * Avalonia window that shows a message through a MessageBoxViewModel titled "Message Box" and
 * closes itself from a button handler.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class MessageBox : ReactiveWindow<MessageBoxViewModel>
{
    public MessageBox()
    {
        InitializeComponent(true);
        this.WhenActivated(disposables => { });
        // The parameterless form gives the view model a null message.
        DataContext = new MessageBoxViewModel(null, "Message Box");
    }

    public MessageBox(string message)
    {
        InitializeComponent(true);
        this.WhenActivated(disposables => { });
        DataContext = new MessageBoxViewModel(message, "Message Box");
    }

    /// <summary>
    /// Casts the visual root, which is this window, and closes it.
    /// </summary>
    private void CloseButtonClick(object? sender, RoutedEventArgs e)
    {
        ((Avalonia.Controls.Window)VisualRoot!).Close();
    }
}
