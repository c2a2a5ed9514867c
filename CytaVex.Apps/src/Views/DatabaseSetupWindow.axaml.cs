/*
 * Avalonia window that closes itself when its setup view model raises Closed, passing the event's
 * saved value as the dialog result.
 */
using Avalonia.Controls;

using CytaVex.Apps.ViewModels;

namespace CytaVex.Apps.Views;

public partial class DatabaseSetupWindow : Window
{
    public DatabaseSetupWindow()
    {
        InitializeComponent();

        DataContextChanged += (_, _) =>
        {
            // Any other DataContext type, or null, attaches no handler.
            if (DataContext is DatabaseSetupViewModel viewModel)
            {
                viewModel.Closed += (_, saved) => Close(saved);
            }
        };
    }
}
