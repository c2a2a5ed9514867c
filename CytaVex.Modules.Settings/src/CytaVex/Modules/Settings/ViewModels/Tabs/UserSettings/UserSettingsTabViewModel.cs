/*
 * Edits the signed-in user's profile, picture, interface language and theme in a settings tab.
 * Loading fetches the user by the login result's id, then loads the picture and copies the date of
 * birth, language and current theme into the pickers. Saving waits for any picture upload, maps
 * the profile to an edit DTO and stores it. It applies and persists a changed theme, then
 * broadcasts a user-data update, then switches the language if it changed. One static slot tracks
 * the live instance: constructing a new tab deactivates the previous one, so only the newest tab
 * reloads when user data changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI.Fody.Helpers;
using Mapster;
using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;

/// <summary>
/// The "User settings" tab: the signed-in user's profile (photo + personal details) and the
/// appearance toggle (light/dark theme). The interface language is a personal preference and
/// lives here too.
/// </summary>
public class UserSettingsTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// Shared by every instance; holds the one tab whose update handler is still subscribed.
    /// </summary>
    private static UserSettingsTabViewModel _activeInstance;

    /// <summary>
    /// Kept in a field so Deactivate can unsubscribe the same delegate that was added.
    /// </summary>
    private readonly EventHandler _userDataUpdatedHandler;
    private readonly IUserAppService _userAppService;
    private readonly IFilesService _filesService;

    /// <summary>
    /// The language last loaded or saved; a save calls ChangeLanguage only when the edited value
    /// differs from it.
    /// </summary>
    private Language _previousLanguageOption;
    /// <summary>
    /// The theme actually applied. A differing SelectedTheme means the user picked a new theme that
    /// has not been saved yet.
    /// </summary>
    private string _appliedTheme;

    public UserSettingsTabViewModel(IUserAppService userAppService,
        IFilesService filesService)
    {
        ThemeOptions = ThemeService.Instance.AvailableThemes.Select(t => t.Name).ToList();
        SelectedTheme = ThemeService.Instance.CurrentTheme.Name;
        _appliedTheme = ThemeService.Instance.CurrentTheme.Name;

        SexOptions = Enum.GetValues<Sex>().ToList();
        LanguageOptions = Enum.GetValues<Language>().ToList();

        _userAppService = userAppService;
        _filesService = filesService;
        UpdateUserSettingCommand = ReactiveCommand.CreateFromTask(UpdateUserSetting);
        Picture = new ProfilePictureEditor(filesService);

        _activeInstance?.Deactivate();
        _activeInstance = this;
        // Nothing awaits this handler, so load failures are logged here instead of escaping from
        // the event.
        _userDataUpdatedHandler = async (_, _) =>
        {
            try
            {
                await LoadUserData();
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Reloading the user settings");
            }
        };
        ServiceNotifications.Instance.UserDataUpdatedEvent += _userDataUpdatedHandler;

        BeginLoading();
    }

    /// <summary>
    /// Releases this tab's global subscriptions.
    /// </summary>
    public void Deactivate()
    {
        ServiceNotifications.Instance.UserDataUpdatedEvent -= _userDataUpdatedHandler;
        if (ReferenceEquals(_activeInstance, this))
            _activeInstance = null;
    }

    protected override async Task OnLoadAsync()
    {
        await LoadUserData();

        // Pushes date picker changes into whatever UserData is current, including one replaced by
        // a reload. WhereNotNull means clearing the picker leaves the stored date unchanged.
        this.WhenAnyValue(x => x.SelectedDate)
            .WhereNotNull()
            .Subscribe(_ => { if (UserData != null) UserData.DateOfBirth = SelectedDate; });
    }

    private async Task LoadUserData()
    {
        UserData = await LoginUserData();
        await Picture.LoadAsync(UserData.ProfilePictureId);
        SelectedDate = UserData.DateOfBirth;
        _previousLanguageOption = UserData.Language;
        _appliedTheme = ThemeService.Instance.CurrentTheme.Name;
        // Resets the picker to the applied theme, dropping any unsaved pick.
        SelectedTheme = _appliedTheme;
    }

    // ---- theme picker ----

    public List<string> ThemeOptions { get; }

    [Reactive] public string SelectedTheme { get; set; }

    // ---- personal details ----

    [Reactive] public DateTime? SelectedDate { get; set; }

    public List<Sex> SexOptions { get; }

    public List<Language> LanguageOptions { get; }

    /// <summary>The signed-in user's editable profile.</summary>
    [Reactive] public UserDto UserData { get; set; }

    // ---- commands ----

    public ICommand UpdateUserSettingCommand { get; }

    private async Task UpdateUserSetting()
    {
        // Nothing has been loaded yet, so there is nothing to save.
        if (UserData == null)
            return;

        // Paired with the finally block, so the form is re-enabled even when a step throws. The
        // exception itself still reaches the command.
        Loaded(false);

        try
        {
            // Waits for a pending picture upload so that the picture picked last is the one stored.
            await Picture.WaitForUploadAsync();
            UserData.ProfilePictureId = Picture.PictureId;

            var editUserDto = ObjectMapper.Map<EditUserDto>(UserData);
            await _userAppService.UpdateUserAsync(editUserDto);

            // Live-switch the theme when the user picks a different one.
            if (SelectedTheme != _appliedTheme)
            {
                _appliedTheme = SelectedTheme;
                ThemeService.Instance.ApplyTheme(SelectedTheme);
                // The theme choice is written to local app settings as well as applied live.
                AppSettingsManager.Instance.Settings.Theme = SelectedTheme;
                await AppSettingsManager.Instance.SaveSettings();
            }

            // This also fires this tab's own handler, which reloads the profile from the server.
            ServiceNotifications.Instance.UserDataUpdated();

            if (editUserDto.Language != _previousLanguageOption)
            {
                _previousLanguageOption = editUserDto.Language;
                await ChangeLanguage(editUserDto.Language.ToString());
            }
        }
        finally
        {
            Loaded(true);
        }
    }

    private async Task ChangeLanguage(string selectedLanguage)
    {
        // No tenant id is sent with the language change.
        int? tenantId = null;

        await _userAppService.ChangeLanguage(tenantId, ApplicationLocalDataProvider.LoginResult.User.Id,
            new ChangeUserLanguageDto { LanguageName = UserData.Language.ToString() });

        // Example: the Language value French gives the string "French", which maps to "fr". Any
        // name not listed here falls back to "en".
        string languageCode = selectedLanguage switch
        {
            "French" => "fr",
            "fr" => "fr",
            "fr-FR" => "fr",
            "fr-CA" => "fr",
            "fr-BE" => "fr",
            "France" => "fr",
            _ => "en"
        };

        AppSettingsManager.Instance.Settings.Language = languageCode;
        await AppSettingsManager.Instance.SaveSettings();
        // Reloads the localized strings so the interface switches to the new language.
        LanguageLocalizer.Instance.LoadLanguage(languageCode);
    }

    private async Task<UserDto> LoginUserData()
    {
        return await _userAppService.GetAsync(ApplicationLocalDataProvider.LoginResult.User.Id);
    }
    // ---- profile picture ----

    public ProfilePictureEditor Picture { get; }
}
