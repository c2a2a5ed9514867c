/*
 * Code-behind for a Border-based Avalonia view whose content comes from its markup.
 */
namespace CytaVex.Apps.Module.Suppliers.Views;

using Avalonia.Controls;

public partial class AddEditCategoryView : Border
{
    public AddEditCategoryView()
    {
        // Loads the paired AXAML markup; without it the border stays empty.
        this.InitializeComponent();
    }
}
