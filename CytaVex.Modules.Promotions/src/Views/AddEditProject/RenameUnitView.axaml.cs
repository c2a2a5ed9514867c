/*
 * A Border-derived Avalonia view with no logic of its own beyond building its markup-defined
 * content.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Promotions.Views.AddEditProject
{

    public partial class RenameUnitView : Border {
        public RenameUnitView() {
            // Passing true has the generated method load the paired XAML into this view.
            InitializeComponent(true);
        }
    }
}
