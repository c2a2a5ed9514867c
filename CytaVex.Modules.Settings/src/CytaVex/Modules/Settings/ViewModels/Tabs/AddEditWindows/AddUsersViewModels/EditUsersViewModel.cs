/*
 * Drives the dialog for an existing user, where the only change sent to the server is a new
 * password. The constructor seeds ChangePasswordDto with the user's Id and picks the starting role
 * from the user's role names; a subscription then writes each role selection back into
 * UserDto.RoleNames as a one-element array. Saving validates ChangePasswordDto's data annotations
 * and sends it to the user service, setting HasErrors when validation or the call fails.
 */
using Abp.Extensions;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Avalonia.Controls;
using cytaVex.Modules.Settings.Models;
using cytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using cytaVex.apps.MVVM.Services.Application;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using cytaVex.apps.MVVM.ViewModels;
namespace cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;

public class EditUsersViewModel : ViewModelBase, IRoutableViewModel
{
    private CreateUserDto newUser;
    public IEnumerable<UserRole> UserRole { get; } = Enum.GetValues(typeof(UserRole)).Cast<UserRole>();
    public EditUsersViewModel(UserDto userDto, IScreen screen = null)
    {
        HostScreen = screen;
        ChangePasswordDto = new ChangePasswordDto
        {
            UserId = userDto.Id,
        };
        SaveButtonCommand = ReactiveCommand.Create<Window>(SaveClient);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        UserDto = userDto;
        
        UserRole selectedRole = MapRoleNamesToEnum(userDto.RoleNames);


        var roles = UserRole.ToList();
        // selectedRole is always a UserRole value and roles holds every value of the enum, so
        // IndexOf finds it.
        int index = roles.IndexOf(selectedRole);

        SelectedUserRole = roles[index]; 
        this.WhenAnyValue(x => x.SelectedUserRole)
            .WhereNotNull()
            .Subscribe(_ => UserDto.RoleNames = [SelectedUserRole.ToString()]);
    }
    
    
    /// <summary>
    /// Returns the first role name that parses as a UserRole after ToPascalCase, ignoring case; an
    /// empty array or no match falls back to User.
    /// </summary>
    private UserRole MapRoleNamesToEnum(string[] roleNames)
    {
        foreach (var roleName in roleNames)
        {
            if (Enum.TryParse<UserRole>(roleName.ToPascalCase(), ignoreCase: true, out var role))
            {
                return role;
            }
        }
        return Models.UserRole.User; 
    }

    public string UrlPathSegment { get; }
    public IScreen? HostScreen { get; }
    [Reactive] public ChangePasswordDto ChangePasswordDto { get; set; }
    [Reactive] public UserRole SelectedUserRole { get; set; }
    [Reactive] public UserDto UserDto { get; set; }
    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public ReactiveCommand<string, Unit> ValidateCommand { get; }
    
    
    public bool IsValid
    {
        get
        {
            var validationContext = new ValidationContext(ChangePasswordDto);
            var results = new List<ValidationResult>();
            return Validator.TryValidateObject(ChangePasswordDto, validationContext, results, true);
        }
    }
    [Reactive] public bool HasErrors { get; set; }
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
    /// <summary>
    /// HasErrors is set on failure but never cleared here, so it stays true after a failed attempt.
    /// The window closes before the audit entry is written.
    /// </summary>
    private async void SaveClient(Window window)
    {
       
        
        if (IsValid)
        {
            try
            {
                await ApplicationServiceProvider.UserAppService.ChangePasswordByUserId(ChangePasswordDto);
                window.Close();
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Update User", "User.User.Service");
            }
            catch (Exception)
            {
                HasErrors = true;
            }
        }
        else
        {
            HasErrors = true;
        }
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }
}
