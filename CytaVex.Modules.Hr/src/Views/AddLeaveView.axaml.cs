/*
 * Avalonia view typed to AddLeaveViewModel through ReactiveUI's ReactiveUserControl.
 */
using Avalonia.ReactiveUI;

using CytaVex.Modules.Hr.ViewModels;

namespace CytaVex.Modules.Hr.Views;

public partial class AddLeaveView : ReactiveUserControl<AddLeaveViewModel>
{
    public AddLeaveView()
    {
        // Loads the controls declared in the paired markup file.
        InitializeComponent();
    }
}
