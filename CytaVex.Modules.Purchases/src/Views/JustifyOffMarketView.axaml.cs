/*
 * Avalonia ReactiveUI view typed to JustifyOffMarketViewModel, loading its paired XAML layout when
 * constructed.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class JustifyOffMarketView : ReactiveUserControl<JustifyOffMarketViewModel>
{
     public JustifyOffMarketView() => InitializeComponent();
}
