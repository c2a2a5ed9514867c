namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

using global::Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

#pragma warning disable CA1515
public partial class AddEditCompanyView : ReactiveUserControl<AddEditCompanyViewModel>
{
}
