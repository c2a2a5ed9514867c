/*
 * Drives the dialog that creates a new user from the form-bound UserLocal. A subscription set up
 * in the constructor mirrors the selected role into UserLocal.RoleNames as a one-element array.
 * Saving validates UserLocal's data annotations, compares its password with ConfirmPassword, maps
 * UserLocal onto a CreateUserDto and sends it to the user service. The class also has helpers that
 * update an existing user, change the logged-in user's language and fetch the logged-in user's
 * record.
 */
using Abp.AutoMapper;
using Abp.Extensions;
using Avalonia.Input;
using DateTime = System.DateTime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using cytaVex.Authorization.Users;
using cytaVex.Modules.Settings.Models;
using cytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using cytaVex.apps.MVVM.Services.Application;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using cytaVex.apps.MVVM.Services.Localization;
using cytaVex.apps.MVVM.ViewModels;
using User = cytaVex.Authorization.Users.User;
namespace cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;

public class AddUsersViewModel : ViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Every value of the UserRole enum, in declaration order, offered as the role choices.
    /// </summary>
    public IEnumerable<UserRole> UserRole { get; } =
        Enum.GetValues(typeof(UserRole)).Cast<UserRole>();
    public AddUsersViewModel(IScreen screen = null)
    {
        HostScreen = screen;
        SaveButtonCommand = ReactiveCommand.Create<Window>(SaveUserAsync);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        // Defaults to User and RoleNames is seeded with the same name; the subscription below then
        // rewrites RoleNames with a new array whenever the role changes.
        SelectedUserRole = Modules.Settings.Models.UserRole.User;
        UserLocal = new UserLocal
        {
            RoleNames = [SelectedUserRole.ToString()]
        };
        this.WhenAnyValue(x => x.SelectedUserRole)
            .WhereNotNull()
            .Subscribe(_ => UserLocal.RoleNames = [SelectedUserRole.ToString()]);
        
    }

    public string UrlPathSegment { get; }
   
    public IScreen? HostScreen { get; }

    [Reactive] public UserLocal UserLocal { get; set; }

    public bool IsValid
    {
        get
        {
            // Checks every data-annotation attribute on UserLocal, since validateAllProperties is
            // true, not only Required ones; the collected messages are discarded. ConfirmPassword
            // is not part of this check, only of the comparison in SaveUserAsync.
            var validationContext = new ValidationContext(UserLocal);
            var results = new List<ValidationResult>();
            return Validator.TryValidateObject(UserLocal, validationContext, results, true);
        }
    }

    [Required(ErrorMessage = "Confirm Password is required")]
    [Reactive]
    public string ConfirmPassword { get; set; }
    [Reactive] public bool HasErrors { get; set; }
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
    [Reactive] public UserRole SelectedUserRole { get; set; }

    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public ReactiveCommand<string, Unit> ValidateCommand { get; }
    

    /// <summary>
    /// Copies the UserDto field by field into an EditUserDto and sends it; a failure is only
    /// written to the console.
    /// </summary>
    public async void UpdateUserSetting(UserDto user)
    {
        try
        {
            var updateUser = new EditUserDto
            {
                Id = user.Id,
                UserName = user.UserName,
                FullName = user.FullName,
                EmailAddress = user.EmailAddress,
                RoleNames = user.RoleNames,
                Surname = user.Surname,
                DateOfBirth = user.DateOfBirth,
                Name = user.Name,
                Sex = user.Sex,
                Language = user.Language,
                PhoneNo = user.PhoneNo,
                IsActive = user.IsActive,
                ProfileImage = user!.ProfileImage
            };

            await ApplicationServiceProvider.UserAppService.UpdateUserAsync(updateUser);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
    

    private async Task ChangeLanguage(string selectedLanguage,string language)
    {
        // Stays null when the login has no tenant, or when reading the login result throws a
        // NullReferenceException.
        int? tenantId = null;
        try
        {
            tenantId = ApplicationLocalDataProvider.LoginResult.Tenant?.Id;
        }
        catch (NullReferenceException e)
        {
        }

        await ApplicationServiceProvider.UserAppService.ChangeLanguage(tenantId,
            ApplicationLocalDataProvider.LoginResult.User.Id, new ChangeUserLanguageDto() { LanguageName = language });
        // The server receives the language argument, while the local UI language comes from
        // selectedLanguage: "French", "France" and the fr, fr-FR, fr-CA, fr-BE codes give "fr";
        // any other value, e.g. "de", gives "en".
        var lang = selectedLanguage switch
        {
            "French" => "fr",
            "fr" => "fr",
            "fr-FR" => "fr",
            "fr-CA" => "fr",
            "fr-BE" => "fr",
            "France" => "fr",
            _ => "en"
        };
        LanguageLocalizer.Instance.LoadLanguage(lang);
    }

    private CreateUserDto newUser;
    private async void SaveUserAsync(Window window)
    {
        
        if (IsValid)
        {
            // A mismatch returns silently, without setting HasErrors or showing any message.
            if (UserLocal.Password != ConfirmPassword)
            {
                return;
            }
            newUser = new CreateUserDto();
            ObjectMapper.Map(UserLocal, newUser);
            
            try
            {
                // The window closes only on a non-null result, but the audit entry is written
                // whenever CreateAsync does not throw.
                if (await ApplicationServiceProvider.UserAppService.CreateAsync(newUser) != null)
                {
                    window.Close();
                };

                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Save User", "User.User.Service");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        // An invalid form or a failed create leaves the window open, so the fields can be corrected.
    }

    public async Task<UserDto?> LoginUserData()
    {
        // Looks up the logged-in user's record from the user service by Id; a null from the
        // service is passed back as null.
        User user = ApplicationLocalDataProvider.LoginResult.User;
        ;
        var x = new Abp.Application.Services.Dto.EntityDto<long>
        {
            Id = user.Id
        };
        var d = await ApplicationServiceProvider.UserAppService.GetAsync(x);
        if (d != null)
        {
            return d;
        }
        
        return null;
    }
    
    private void CancelButton(Window window)
    {
        window.Close();
    }
}
