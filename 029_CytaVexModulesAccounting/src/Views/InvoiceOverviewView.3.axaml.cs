using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class InvoiceOverviewView : ReactiveUserControl<InvoiceOverviewViewModel>;
