/*
 * Code-behind of the basic fields page, whose constructor only loads the control's markup and
 * holds no logic of its own.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Promotions.Views.AddEditProject.Pages
{
    public partial class AddEditProjectBasicFieldsView : UserControl
    {
        public AddEditProjectBasicFieldsView()
        {
            InitializeComponent();
        }
    }
}
