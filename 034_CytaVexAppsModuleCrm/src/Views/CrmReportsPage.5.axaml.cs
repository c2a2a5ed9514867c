using CytaVex.Apps.Module.Crm.ViewModels;

using Avalonia.Controls;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{
}
