/*
 * Code-behind for an Avalonia ReactiveUI control whose ViewModel is an AddEditDealViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views
{
    public partial class AddEditDealView : ReactiveUserControl<AddEditDealViewModel>
    {
        public AddEditDealView()
        {
            // Loads the control's XAML before any child controls are used.
            InitializeComponent();
        }
    }
}
