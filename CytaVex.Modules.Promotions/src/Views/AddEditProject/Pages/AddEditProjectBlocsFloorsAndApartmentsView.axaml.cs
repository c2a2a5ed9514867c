/*
 * Avalonia user control whose constructor only loads its paired AXAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Promotions.Views.AddEditProject.Pages;

public partial class AddEditProjectBlocsFloorsAndApartmentsView : UserControl
{
    public AddEditProjectBlocsFloorsAndApartmentsView()
    {
        InitializeComponent();
    }
}
