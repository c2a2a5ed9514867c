// AddEditFrameworkContractView.axaml.cs — Code-behind (keine Logik; Avalonia erfordert InitializeComponent)
using Avalonia.Controls;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

public partial class AddEditFrameworkContractView : ReactiveUserControl<ViewModels.AddEditFrameworkContractViewModel>
{
    /// <summary>
    /// Builds the control from its paired AXAML markup, and the ReactiveUserControl base types its
    /// ViewModel property as AddEditFrameworkContractViewModel.
    /// </summary>
    public AddEditFrameworkContractView() { InitializeComponent(); }
}
