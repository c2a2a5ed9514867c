using Avalonia.Controls;

namespace CytaVex.Apps.Module.Suppliers.Views {
    public partial class AddSupplierSliderView : global::Avalonia.Controls.Border
    {
        public AddSupplierSliderView()
        {
            InitializeComponent(true);
        }
    }
}
