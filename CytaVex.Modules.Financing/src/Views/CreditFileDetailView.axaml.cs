/*
 * Avalonia view for a credit file's details, typed to its view model through ReactiveUI.
 */
#pragma warning disable IL2026, IL3050, IL2091, IL3051, IL2046, CS0105
using Avalonia.ReactiveUI;
using CytaVex.Modules.Financing.ViewModels;
namespace CytaVex.Modules.Financing.Views;

public partial class CreditFileDetailView : ReactiveUserControl<CreditFileDetailViewModel>
{
    public CreditFileDetailView()
    {
        // Loads the paired markup; without this call the control has no content.
        InitializeComponent();
    }
}
