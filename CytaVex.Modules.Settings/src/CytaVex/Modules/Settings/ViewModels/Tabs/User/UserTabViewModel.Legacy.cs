/*
 * Lists active users and shows the logged-in user's profile picture when one is stored. The
 * constructor starts with an empty list and the add-user stack visible. It then starts
 * LoadUsersData without awaiting it, so the list and the picture appear only once the user service
 * replies. The two visibility flags are always switched together, so exactly one of the two stacks
 * shows.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using cytaVex.Authorization.Users;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Localization;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Users;
using cytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Services.DialogService;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.User;

public class UserTabViewModel : ViewModelBase
{
    public UserTabViewModel()
    {
        UsersList = new ObservableCollection<UserDto>();
        ShowUserDeleteDialog = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();
        UserImageStackVisible = false;
        AddUserStackVisible = true;
        LoadUsersData();
    }

    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowUserDeleteDialog { get; }

    [Reactive] public ObservableCollection<UserDto>? UsersList { get; set; }

    [Reactive] public Bitmap? UserImageSource { get; set; }

    [Reactive] public bool UserImageStackVisible { get; set; }

    [Reactive] public UserDto? UserData { get; set; }

    [Reactive] public bool AddUserStackVisible { get; set; }

    public async Task LoadUsersData()
    {
        var userService = ApplicationServiceProvider.UserAppService;

        var input = new PagedUserResultRequestDto()
        {
            IsActive = true
        };
        // Only the first 1000 active users are requested; any further users are not loaded.
        input.MaxResultCount = 1000;
        input.SkipCount = 0;
        input.Keyword = "";

        var usersResult = await userService.GetAllAsync(input);
        // The collection is replaced rather than filled, and the reactive setter notifies
        // bindings. If the result is null, the empty collection from the constructor stays.
        if (usersResult != null) UsersList = new ObservableCollection<UserDto>(usersResult.Items);

        var loginResultUser = ApplicationLocalDataProvider.LoginResult.User;
        // If the logged-in user is not in the fetched list, or has no ProfileImage, the default
        // visibility is left unchanged.
        if (UsersList.Where(s => s.Id == loginResultUser.Id).FirstOrDefault()?.ProfileImage != null)
        {
            var image = UsersList.Where(s => s.Id == loginResultUser.Id).FirstOrDefault()?.ProfileImage;
            // The Bitmap is built only when the stored path exists as a file.
            if (File.Exists(image))
            {
                var profileImage = new Bitmap(image);
                UserImageSource = profileImage;
                UserImageStackVisible = true;
                AddUserStackVisible = false;
            }
        }
    }
}
