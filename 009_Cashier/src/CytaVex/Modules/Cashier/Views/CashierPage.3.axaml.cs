using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.ViewModels;
using System.Reactive.Disposables;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashierPage : ReactiveUserControl<CashierViewModel>
{
}
