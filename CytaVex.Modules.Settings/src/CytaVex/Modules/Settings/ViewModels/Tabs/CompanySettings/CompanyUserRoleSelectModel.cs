/*
 * One user's row in a role picker: the user, a selection flag, the chosen role index and an edit
 * lock, each raising change notifications.
 */
using CytaVex.Users.Dto;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

public class CompanyUserRoleSelectModel : ReactiveObject
{
    [Reactive]
    public bool IsNotEditable { get; set; }

    [Reactive]
    public bool IsSelected { get; set; }

    [Reactive]
    public UserDto User { get; set; }

    [Reactive]
    public int SelectedRoleIndex { get; set; }
}
