/*
 * Code-behind for the side panel whose data context is an AddEditBankAccountViewModel; the
 * constructor only calls InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury;

/// <summary>The side panel of <see cref="AddEditBankAccountViewModel"/>.</summary>
public partial class AddEditBankAccountView : ReactiveUserControl<AddEditBankAccountViewModel>
{
    public AddEditBankAccountView()
    {
        InitializeComponent();
    }
}
