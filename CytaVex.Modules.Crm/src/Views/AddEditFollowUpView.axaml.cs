/*
 * Code-behind for a ReactiveUI view whose ViewModel property is typed as AddEditFollowUpViewModel.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class AddEditFollowUpView : ReactiveUserControl<AddEditFollowUpViewModel>
{
    public AddEditFollowUpView()
    {
        // Loads the paired AXAML markup so its controls exist once construction finishes.
        InitializeComponent();
    }
}
