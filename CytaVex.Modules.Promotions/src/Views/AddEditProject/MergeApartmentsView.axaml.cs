/*
 * Code-behind of a Border-based view that only loads its markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Promotions.Views.AddEditProject;

public partial class MergeApartmentsView : Border
{
    public MergeApartmentsView() => InitializeComponent();
}
