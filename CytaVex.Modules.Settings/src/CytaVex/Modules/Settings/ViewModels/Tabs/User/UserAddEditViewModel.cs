/*
 * View model for a sliding panel that either creates a user or edits the one passed in. The
 * constructor picks the mode, wires reactive subscriptions and starts loading. OnLoadAsync then
 * fetches the roles, wraps each one in a UserRoleModel row, preselects the user's current roles
 * and loads any existing profile picture. Role rows toggle through their SelectCommand, which
 * calls back into RolesSelectionCountChanged to keep SelectedRolesCount and IsThereAnySelectedRole
 * current. SaveCommand checks the fields in a fixed order, waits for any picture upload, then
 * creates or updates the user, writes an audit log and closes the panel on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CytaVex.Domain;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.User
{
    public partial class UserAddEditViewModel : LazyLoadedViewModelBase
    {
        private readonly IUserAppService _userAppService;
        private readonly IRoleAppService _roleAppService;
        private readonly IFilesService _filesService;
        private readonly ICompanyService _companyService;
        /// <summary>
        /// Supplies the current company id, used only when linking a newly created user to a
        /// company.
        /// </summary>
        private readonly ICompanyContextService _companyContextService;
        
        public UserAddEditViewModel(
            IUserAppService userAppService,
            IRoleAppService roleAppService,
            IFilesService filesService,
            ICompanyService companyService,
            ICompanyContextService companyContextService,
            UserDto userDto = null)
        {
            _userAppService = userAppService;
            _roleAppService = roleAppService;
            _filesService = filesService;
            _companyService = companyService;
            _companyContextService = companyContextService;
            
            // The mode is fixed here: a null userDto means add mode, with a blank UserDto that the
            // form fills in place.
            IsEditing = userDto != null;
            SelectedUser = userDto ?? new UserDto();

            // WhenAnyValue also emits the current value on subscribing, so the flag starts out
            // false while the count is 0.
            this.WhenAnyValue(x => x.SelectedRolesCount).Subscribe(_ =>
            {
                IsThereAnySelectedRole = SelectedRolesCount > 0;
            });

            // WhereNotNull means that clearing the date picker leaves the last chosen DateOfBirth
            // on the user.
            this.WhenAnyValue(x => x.SelectedDate)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    SelectedUser.DateOfBirth = SelectedDate;
                });

            Picture = new ProfilePictureEditor(filesService);

            BeginLoading();
        }

        protected override async Task OnLoadAsync()
        {
            var rolesResult = await _roleAppService.GetAllRolesWithBasicDetails();
            var rolesData = new ObservableCollection<RoleDto>(rolesResult);
            
            // Every row starts with IsSelected false until the preselection below.
            Roles = new ObservableCollection<UserRoleModel>(
                rolesData.Select(roleDto => new UserRoleModel
                {
                    RoleDto = roleDto
                }));
            
            if (IsEditing)
            {
                // Only ConfirmPassword is seeded from the stored password; the password checks in
                // SaveCommand run in add mode only.
                ConfirmPassword = SelectedUser.Password;
                // Setting SelectedDate fires the subscription above, which writes the same value
                // back to DateOfBirth.
                SelectedDate = SelectedUser.DateOfBirth;
               
                // Select initial roles
                var selectedRoleNames = (SelectedUser.RoleNames ?? Array.Empty<string>())
                    .Select(r => r.ToUpper())
                    .ToList();
                    
                foreach (var roleModel in Roles)
                {
                    // Names are compared upper-cased, so a user role "Admin" selects a listed role
                    // "ADMIN". A null RoleNames counts as empty and selects nothing.
                    roleModel.IsSelected = selectedRoleNames.Contains(roleModel.RoleDto.Name.ToUpper());
                }
            }
            
            // The rows were marked directly rather than through SelectCommand, so the count must
            // be taken again here.
            RolesSelectionCountChanged();
            
            // New users have no picture id, so nothing is loaded for them.
            if (SelectedUser?.ProfilePictureId != null)
            {
                await Picture.LoadAsync(SelectedUser?.ProfilePictureId);
            }
        }
        
        [Reactive] public bool IsEditing { get; set; }

        [Reactive] public UserDto SelectedUser { get; set; }

        [Reactive] public string NewPassword { get; set; }
        [Reactive] public string ConfirmPassword { get; set; }
        
        [Reactive] public DateTime? SelectedDate { get; set; }

        public ProfilePictureEditor Picture { get; }
        
        [Reactive] public ObservableCollection<UserRoleModel> Roles { get; set; }
        
        [Reactive] public int SelectedRolesCount { get; set; }
        
        [Reactive] public bool IsThereAnySelectedRole { get; set; }

        public void RolesSelectionCountChanged()
        {
            // The count is redone over the whole list rather than adjusted by one, so it stays
            // right however many rows changed.
            SelectedRolesCount = Roles.Count(x => x.IsSelected);
        }

        /// <summary>
        /// Lists every defined value of the enum for the form's choice list.
        /// </summary>
        public List<Sex> SexOptions { get; } = Enum.GetValues<Sex>().ToList();

        public List<Language> LanguageOptions { get; } = Enum.GetValues<Language>().ToList();
        
        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() =>
        {
            SlidingContentService.Instance.CloseSlidingContent<UserAddEditViewModel>(null);
        });

        public ReactiveCommand<Unit, Unit> SaveCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    // The first failing check shows its message and ends the save. With a blank
                    // username and a bad email, only "Username is required" appears.
                    if (string.IsNullOrWhiteSpace(SelectedUser.UserName))
                    {
                        DisplayError("Username is required");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(SelectedUser.Name))
                    {
                        DisplayError("First name is required");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(SelectedUser.Surname))
                    {
                        DisplayError("Last name is required");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(SelectedUser.EmailAddress))
                    {
                        DisplayError("Email is required");
                        return;
                    }

                    if (!EmailRegex().IsMatch(SelectedUser.EmailAddress))
                    {
                        DisplayError("Email is not valid");
                        return;
                    }

                    // Password rules apply only when creating a user.
                    if (!IsEditing)
                    {
                        if (string.IsNullOrWhiteSpace(NewPassword))
                        {
                            DisplayError("Password is required");
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(ConfirmPassword))
                        {
                            DisplayError("Confirm password is required");
                            return;
                        }

                        // Checked after the blank test: 128 characters pass and 129 are rejected.
                        if (NewPassword.Length > 128)
                        {
                            DisplayError("Password is too long");
                            return;
                        }

                        // String inequality is ordinal and case-sensitive, so "Secret" and
                        // "secret" do not match.
                        if (NewPassword != ConfirmPassword)
                        {
                            DisplayError("Passwords do not match");
                            return;
                        }
                    }
                    
                    var selectedRoles = Roles.Where(x => x.IsSelected).Select(x => x.RoleDto).ToArray();
                    if (selectedRoles.Length == 0)
                    {
                        DisplayError("At least one role must be selected");
                        return;
                    }
                    
                    // The checked role names are written onto the DTO before it is mapped below,
                    // so the mapped DTO carries them.
                    SelectedUser.RoleNames = selectedRoles.Select(x => x.Name).ToArray();

                    // Waits for a pending picture upload so that the picture picked last is the
                    // one stored.
                    await Picture.WaitForUploadAsync();
                    // The editor's id replaces whatever picture id the user had before.
                    SelectedUser.ProfilePictureId = Picture.PictureId;

                    try
                    {
                        Loaded();
                        
                        if (!IsEditing)
                        {
                            var createUserDto = ObjectMapper.Map<CreateUserDto>(SelectedUser);
                            // The password comes from NewPassword and is set after mapping.
                            createUserDto.Password = NewPassword;
                            var user = await _userAppService.CreateAsync(createUserDto);

                            // The panel stays open so the user can try again.
                            if (user == null)
                            {
                                DisplayError("Unknown error occured. Please try again");
                                return;
                            }

                            if (selectedRoles.Length != 0)
                            {
                                // Only the first checked role is used for the company link. With
                                // Admin and Viewer checked, Admin's id is sent.
                                var roleId = selectedRoles.FirstOrDefault()!.Id;
                                // If there is no current company, .Value throws, and the catch
                                // below shows that message.
                                var companyId = _companyContextService.GetCurrentCompanyId()!.Value;
                                await _companyService.AddUserToCompany(companyId,user.Id, roleId);
                            }

                            await _userAppService.SaveAuditLogs("Create User", "User.User.Service");
                        }
                        else
                        {
                            var editUserDto = ObjectMapper.Map<EditUserDto>(SelectedUser);
                            var user = await _userAppService.UpdateAsync(editUserDto);

                            if (user == null)
                            {
                                DisplayError("Unknown error occured. Please try again");
                                return;
                            }

                            await _userAppService.SaveAuditLogs("Edit User", "User.User.Service");
                        }
                        
                        Loaded(true);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from mapping or the service calls is shown by its message,
                        // or by the generic text when the message is empty. The return keeps the
                        // panel open.
                        DisplayError(string.IsNullOrEmpty(ex.Message)
                            ? "Unknown error occured. Please try again"
                            : ex.Message);
                        return;
                    }

                    // Reached only when every step above succeeded.
                    SlidingContentService.Instance.CloseSlidingContent(this);
                });
            }
        }
        
        [GeneratedRegex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$")]
        private static partial Regex EmailRegex();

        protected override Task ReportLoadFailureAsync(Exception exception)
        {
            // Load failures go to the load-error display rather than to DisplayError.
            DisplayLoadError(exception.Message);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// One selectable row per role. SelectCommand takes the owning view model as its parameter so
    /// that toggling can update that view model's count.
    /// </summary>
    public class UserRoleModel : ReactiveObject
    {
        [Reactive] public RoleDto RoleDto { get; set; }
        [Reactive] public bool IsSelected { get; set; }

        public ReactiveCommand<UserAddEditViewModel, Unit> SelectCommand => ReactiveCommand.Create<UserAddEditViewModel>(vm =>
        {
            // Toggle first, then recount. With two rows checked, unchecking one gives 1;
            // unchecking the last gives 0 and turns IsThereAnySelectedRole false.
            IsSelected = !IsSelected;
            vm.RolesSelectionCountChanged();
        });
    }
}
