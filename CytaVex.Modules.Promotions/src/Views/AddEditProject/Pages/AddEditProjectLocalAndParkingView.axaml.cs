namespace CytaVex.Modules.Promotions.Views.AddEditProject.Pages {
    using Avalonia.Controls;

    public partial class AddEditProjectLocalAndParkingView : UserControl {
        public AddEditProjectLocalAndParkingView() {
            InitializeComponent();
        }
    }
}
