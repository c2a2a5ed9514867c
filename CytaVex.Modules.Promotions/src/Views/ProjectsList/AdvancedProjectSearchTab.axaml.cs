/*
 * Avalonia user control whose code-behind only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;
public partial class AdvancedProjectSearchTab : UserControl
{
    public AdvancedProjectSearchTab()
    {
        // Builds the control tree from the XAML markup.
        InitializeComponent();
    }
}
