/*
 * Code-behind of a user control whose constructor only loads the matching markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Promotions.Views.AddEditProject.Pages;

public partial class AddEditProjectApartmentDetailsView : UserControl
{
    public AddEditProjectApartmentDetailsView()
    {
        InitializeComponent();
    }
}
