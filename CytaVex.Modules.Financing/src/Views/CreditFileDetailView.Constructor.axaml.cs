using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Financing.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Financing.Views;

/// <summary>
/// Markup binds tranche fields directly but routes commands through CreditFileDetailViewModel.
/// </summary>
public partial class CreditFileDetailView : ReactiveUserControl<CreditFileDetailViewModel>
{
}
