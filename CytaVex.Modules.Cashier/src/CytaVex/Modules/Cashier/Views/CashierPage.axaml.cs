using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.Models;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashierPage : ReactiveUserControl<CashierViewModel>
{
    /// <summary>
    /// Page for the cashier screen; its data and actions come from the bound CashierViewModel, not
    /// from this class.
    /// </summary>
    public CashierPage()
    {
        // Loads the AXAML layout; it must run before any named control is used.
        InitializeComponent();
        // The markup holds the row templates; the page itself is built in code.
        BuildLayout();
    }
}
