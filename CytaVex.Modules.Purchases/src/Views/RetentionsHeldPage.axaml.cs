/*
 * Avalonia view for held retentions, typed to RetentionsHeldViewModel through ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Every held retention.
/// </summary>
public partial class RetentionsHeldPage : ReactiveUserControl<RetentionsHeldViewModel>
{
    /// <summary>
    /// InitializeComponent loads the paired XAML markup into this control.
    /// </summary>
    public RetentionsHeldPage() { InitializeComponent(); }
}
