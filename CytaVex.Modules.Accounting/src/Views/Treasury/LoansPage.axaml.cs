/*
 * Code-behind for the loans page, a reactive control typed to LoansViewModel whose constructor
 * just loads its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The plain page of <see cref="LoansViewModel"/>.</summary>
public partial class LoansPage : ReactiveUserControl<LoansViewModel>
{
    public LoansPage()
    {
        // Builds the controls declared in the page's markup.
        InitializeComponent();
    }
}
