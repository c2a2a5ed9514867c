using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

// ReactiveUserControl<T> en lieu de UserControl : la baseline MVVM impose ReactiveUserControl
// pour les vues ciblant un ViewModel ReactiveObject.
public partial class BookingDetailView : ReactiveUserControl<BookingDetailViewModel>
{
    public BookingDetailView()
    {
        // Loads the paired BookingDetailView.axaml markup; without this call the view stays empty.
        InitializeComponent();
    }
}
