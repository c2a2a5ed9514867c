using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class UserAddEditView : ReactiveUserControl<UserAddEditViewModel>
{
}
