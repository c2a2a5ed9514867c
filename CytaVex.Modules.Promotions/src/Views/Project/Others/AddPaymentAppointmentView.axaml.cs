/*
 * Avalonia Border-based view whose content comes entirely from its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Promotions.Views.Project.Others;

public partial class AddPaymentAppointmentView : Border
{
    public AddPaymentAppointmentView()
    {
        // Loads the XAML-defined children; without this call the Border stays empty.
        this.InitializeComponent();
    }
}
