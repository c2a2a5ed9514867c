using Avalonia.ReactiveUI;
using CytaVex.Modules.Financing.ViewModels;

namespace CytaVex.Modules.Financing.Views;

public partial class CreditFileDetailView : ReactiveUserControl<CreditFileDetailViewModel> { }
