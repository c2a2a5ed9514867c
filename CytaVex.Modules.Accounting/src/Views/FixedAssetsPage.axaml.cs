/*
 * Avalonia ReactiveUI view control that is typed to a FixedAssetsViewModel.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class FixedAssetsPage
  : ReactiveUserControl<FixedAssetsViewModel> {
  public FixedAssetsPage() {
    // Builds the control's content from its XAML markup when the page is constructed.
    this.InitializeComponent(true);
  }
}
