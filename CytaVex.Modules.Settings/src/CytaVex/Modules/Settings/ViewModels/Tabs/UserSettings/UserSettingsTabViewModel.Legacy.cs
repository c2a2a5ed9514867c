/*
 * Lets the logged-in user view and edit their own profile. Initialize fetches the user's UserDto
 * and seeds SelectedDate from DateOfBirth, and a subscription copies later date changes back into
 * UserData. UploadUserImageCommand picks an image, copies it under My Documents and previews it.
 * UpdateUserSettingCommand saves UserData through AddUsersViewModel, sends the chosen language to
 * the user service and reloads the UI localization. LanguageOptions and SexOptions hold every
 * value of their enums for pickers to bind to.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using cytaVex.Enums;
using cytaVex.Files;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Services;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Localization;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Users;
using cytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Services.AlertService;
using Services.DialogService;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;

public class UserSettingsTabViewModel : ViewModelBase
{
    public UserSettingsTabViewModel()
    {
        AddUserStackVisible = true;
        UserImageStackVisible = false;

        UploadUserImageCommand = ReactiveCommand.Create(LoadUserSettingData);
        UpdateUserSettingCommand = ReactiveCommand.Create(UpdateUserSetting);

        AddUsersViewModel ??= new AddUsersViewModel(null);

        // Initialize is not awaited, so UserData stays null until the service call returns.
        // Members that read UserData must handle that window.
        Initialize();

        // WhenAnyValue emits the current value when it subscribes and again after each change.
        // Dates that arrive while UserData is null are dropped.
        this.WhenAnyValue(x => x.SelectedDate)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (UserData == null)
                {
                    return;
                }

                UserData.DateOfBirth = SelectedDate;
            });

        // Enum.GetValues yields each declared member, so a new enum member appears in the picker
        // without changes here.
        LanguageOptions = new ObservableCollection<Language>(Enum.GetValues(typeof(Language)).Cast<Language>());

        SexOptions = new ObservableCollection<Sex>(Enum.GetValues(typeof(Sex)).Cast<Sex>());
    }

    [Reactive] public DateTime SelectedDate { get; set; }

    [Reactive] public ObservableCollection<GetAppartmentSettingShortDto>? FacadeSettingList { get; set; }

    [Reactive] public ObservableCollection<GetAppartmentSettingShortDto>? TypeSettingList { get; set; }

    [Reactive] public ObservableCollection<GetAppartmentSettingShortDto>? ModeSettingList { get; set; }

    [Reactive] public ObservableCollection<Sex> SexOptions { get; set; }

    [Reactive] public UserDto? UserData { get; set; }

    [Reactive] public bool UserImageStackVisible { get; set; }

    [Reactive] public bool AddUserStackVisible { get; set; }

    [Reactive] public Bitmap? UserImageSource { get; set; }

    [Reactive] public ObservableCollection<Language> LanguageOptions { get; set; }

    #region --Attributes--

    private AddUsersViewModel AddUsersViewModel { get; }

    #endregion

    #region --Commands and Action--

    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowSettingDeleteDialog { get; }

    public ICommand UploadUserImageCommand { get; }
    public ICommand UpdateUserSettingCommand { get; }

    public ReactiveCommand<string, Unit>? OpenAddNewSettingCommand { get; set; }

    public ReactiveCommand<GetAppartmentSettingShortDto, Unit>? EditNewSettingCommand { get; set; }

    public ReactiveCommand<GetAppartmentSettingShortDto, Unit>? DeleteSettingCommand { get; set; }

    #endregion

    /// <summary>
    /// Lets the user pick an image, copies it into a CytaVexPics folder under My Documents and
    /// previews it.
    /// </summary>
    public async void LoadUserSettingData()
    {
        var openFileDialog = new OpenFileDialog();
        openFileDialog.Filters.Add(new FileDialogFilter
        {
            Name = "Images",
            Extensions = { "jpg", "jpeg", "png" }
        });

        // The owner is the main window of a classic desktop lifetime; under any other lifetime it
        // is null.
        var window = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        var result = await openFileDialog.ShowAsync(window);
        // ShowAsync gives null when the dialog is cancelled. If several files are selected, only
        // the first is used.
        if (result != null && result.Length > 0)
        {
            await using var stream = new FileStream(result[0], FileMode.Open, FileAccess.Read);

            var destlmagepath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexPics"
            );
            // Decoding the bitmap reads the stream forward, which is why Position is reset to 0
            // before the copy.
            var image = new Bitmap(stream);

            if (!Directory.Exists(destlmagepath)) Directory.CreateDirectory(destlmagepath);

            // The source file name is kept, so a later pick with the same name replaces the
            // earlier copy, because FileMode.Create truncates.
            var fileName = Path.GetFileName(result[0]);
            var filePath = Path.Combine(destlmagepath, fileName);

            stream.Position = 0;
            await using (var fileOutput = new FileStream(filePath, FileMode.Create))
            {
                await stream.CopyToAsync(fileOutput);
            }

            // Url points at the copy in CytaVexPics. FileKey is a new GUID on every upload, and
            // Length is the size of the source file.
            var file = new cytaVex.Files.File
            {
                ContentType = Path.GetExtension(result[0]),
                Length = stream.Length,
                Name = Path.GetFileNameWithoutExtension(result[0]),
                FileName = Path.GetFileName(result[0]),
                FileKey = Guid.NewGuid().ToString(),
                Url = filePath
            };
            // If UserData has not loaded yet, the copy is still written but nothing is assigned or
            // previewed.
            if (UserData == null)
            {
                return;
            }

            // The profile image refers to the picked source path, not the copy in CytaVexPics.
            UserData.ProfileImage = result[0];
            // An empty path shows the add-image stack; any other path shows the decoded bitmap in
            // its place.
            if (string.IsNullOrEmpty(result[0]))
            {
                UserImageStackVisible = false;
                AddUserStackVisible = true;
            }
            else
            {
                UserImageStackVisible = true;
                AddUserStackVisible = false;
                UserImageSource = image;
            }
        }
    }

    private async void UpdateUserSetting()
    {
        // The method is async void, so callers cannot observe failure. Any exception, including
        // one from a null UserData, is only written to the console.
        try
        {
            // The profile is saved before the language call, so a failure in ChangeLanguage does
            // not undo the save.
            AddUsersViewModel.UpdateUserSetting(UserData);
            await ChangeLanguage(UserData.Language.ToString());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task ChangeLanguage(string selectedLanguage)
    {
        int? tenantId;

        tenantId = null;
        try
        {
            // The id stays null when the login has no tenant; the catch also covers a null
            // LoginResult.
            tenantId = ApplicationLocalDataProvider.LoginResult.Tenant?.Id;
        }
        catch (NullReferenceException)
        {
            // Handle the case where LoginResult, Tenant, or Id is null
        }

        var userService = ApplicationServiceProvider.UserAppService;
        var tenantIdUser = tenantId;
        // This read sits outside the try, so a null LoginResult throws here and reaches
        // UpdateUserSetting's catch.
        var userId = ApplicationLocalDataProvider.LoginResult.User.Id;

        var changeUserLanguageInput = new ChangeUserLanguageDto
        {
            LanguageName = UserData.Language.ToString()
        };

        // The server is updated before the UI language is reloaded; if this call throws, the UI
        // language stays as it was.
        await userService.ChangeLanguage(tenantIdUser, userId, changeUserLanguageInput);

        string cultureInfo;

        // Several French spellings map to "fr", and every other value falls back to "en". For
        // example, "French" gives fr, while a value such as "German" gives en.
        switch (selectedLanguage)
        {
            case "French":
                cultureInfo = "fr";
                break;
            case "fr":
                cultureInfo = "fr";
                break;
            case "fr-FR":
                cultureInfo = "fr";
                break;
            case "fr-CA":
                cultureInfo = "fr";
                break;
            case "fr-BE":
                cultureInfo = "fr";
                break;
            case "France":
                cultureInfo = "fr";
                break;
            default:
                cultureInfo = "en";
                break;
        }

        LanguageLocalizer.Instance.LoadLanguage(cultureInfo);
    }

    public async Task Initialize()
    {
        UserData = await LoginUserData();
        // SelectedDate is set only after UserData, so the subscription finds the loaded user and
        // writes the same date back to it.
        SelectedDate = UserData.DateOfBirth;
    }

    private static async Task<UserDto?> LoginUserData()
    {
        var user = ApplicationLocalDataProvider.LoginResult.User;

        // The user is looked up by the Id held in the local login result, so this always returns
        // the logged-in user's record.
        var userid = new EntityDto<long>
        {
            Id = user.Id
        };

        var getUser = await ApplicationServiceProvider.UserAppService.GetAsync(userid);

        return getUser != null ? getUser : null;
    }
}
