/*
 * Avalonia view for a loan-detail view model whose constructor only loads its XAML layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury
{
    public partial class LoanDetailView : ReactiveUserControl<LoanDetailViewModel>
    {
        public LoanDetailView()
        {
            // Loads the paired XAML markup; named controls exist only after this call.
            InitializeComponent();
        }
    }
}
