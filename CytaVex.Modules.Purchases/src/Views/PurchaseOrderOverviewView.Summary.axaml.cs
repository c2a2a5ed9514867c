using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using CytaVex.Modules.Purchases.ViewModels;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using CytaVex.Apps.MVVM.ViewModels;
using Avalonia;
namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Row view for one purchase order; the XAML binds number, date, total and an invoice action that
/// receives this row's data context.
/// </summary>
public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{}
