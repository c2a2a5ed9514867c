using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{}
