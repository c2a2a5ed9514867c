/*
 * Reactive Avalonia user control typed to ValidationsTabViewModel; its constructor only loads the
 * paired markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Validations;

namespace CytaVex.Modules.Settings.Views.Tabs.Validations;

public partial class ValidationsTabView : ReactiveUserControl<ValidationsTabViewModel>
{
    public ValidationsTabView() => InitializeComponent();
}
