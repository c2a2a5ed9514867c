/*
 * Avalonia reactive view typed to PayDueViewModel; the constructor only loads its markup.
 */
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

public partial class PayDueView : ReactiveUserControl<ViewModels.PayDueViewModel>
{
    public PayDueView() { InitializeComponent(); }
}
