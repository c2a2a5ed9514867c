/*
 * View model for a sliding page that creates a new supplier or edits an existing one, with a logo
 * image and a searchable category picker. The constructor resolves the file and supplier services,
 * wires the commands and reactive subscriptions, then starts loading without awaiting it. Loading
 * runs in a fixed order: the supplier first, then its picture, categories and countries, because
 * the later steps read the loaded supplier. Saving goes through the supplier service, raises a
 * list-refresh notification and closes the page. Loading progress is reported through IsLoaded and
 * LoadedEvent.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.Models;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Utils;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Clients.Dtos;
using cytaVex.Files;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Category = cytaVex.Suppliers.Category;
using cytaVex.Core;
using cytaVex.apps.Module.Suppliers.Models;


namespace cytaVex.apps.Module.Suppliers.ViewModels
{
	public class AddSupplierViewModel : ViewModelBase, ILazyLoaderViewModel
    {
        private readonly IFilesService _filesService;
        private Task? _uploadPfpProcessTask;
        /// <summary>
        /// Holds the supplier being edited once it has been fetched. SaveSupplier calls update when
        /// this is set and create when it is null.
        /// </summary>
        private CreateSupplierDto _newSupplier;
        private readonly ISupplierAppService _supplierAppService;
        private Supplier? existingSupplier;
        /// <summary>
        /// Id passed to the constructor; when it is null the page works in create mode.
        /// </summary>
        private readonly Guid? existingSupplierId;
        [Reactive] public bool IsFreezeMainWindow { get; set; }
        [Reactive] public CountryDto SelectedCountry { get; set; }
        [Reactive] public List<CountryDto> CountryList { get; set; }
        [Reactive] public bool IsConfirmed { get; set; }
        [Reactive] public Supplier SupplierLocal { get; set; }
        [Reactive] public string PageName { get; set; }

        /// <summary>
        /// Expression-bodied, so every read of this property builds a new command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ClosePageCommand => ReactiveCommand.CreateFromTask(ClosePage);
        public ReactiveCommand<Unit, Unit> UploadProfilePictureCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveButtonCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelButtonCommand { get; }
        public AddSupplierViewModel(Guid? existingSupplier=null)
        {
            _filesService = IocManager.Instance.Resolve<IFilesService>();
            existingSupplierId = existingSupplier;

			_supplierAppService = IocManager.Instance.Resolve<ISupplierAppService>();
			SaveButtonCommand = ReactiveCommand.CreateFromTask(SaveSupplier);
			CancelButtonCommand = ReactiveCommand.CreateFromTask(CancelButton);
			UploadProfilePictureCommand = ReactiveCommand.CreateFromTask(UploadProfilePicture);

			AddEditCategoryVm = new AddEditCategoryViewModel(this, false);
			SearchedCategories = new ObservableCollection<CategoryModel>();
			// Freezes the main window while the category editor is open; the 150 ms throttle
			// delays the change and delivers it on the UI thread.
			this.WhenAnyValue(x => x.IsOpenAddEditCategoryView).Throttle(TimeSpan.FromMilliseconds(150)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
			{
				IsFreezeMainWindow = IsOpenAddEditCategoryView;
			});

			// WhenAnyValue also fires with the current value on subscribe, so these flags start
			// correct before any change.
			this.WhenAnyValue(x => x.UserProfileImage).Subscribe(_ =>
			{
				IsUserProfileImageSet = UserProfileImage is not null;
			});
			this.WhenAnyValue(x => x.SelectedCategory).Subscribe(_ =>
			{
				IsThereSelectedCategory = SelectedCategory is not null;
				// Choosing a category also closes the dropdown popup.
				IsCategoryPopupOpen = false;
			});
			// Search text is throttled so the filter runs once the user pauses for 150 ms, not on
			// every keystroke.
			this.WhenAnyValue(x => x.SearchCategoryText).Throttle(TimeSpan.FromMilliseconds(150)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(async _ =>
			{
				IsContactSearching = true;
				await RefreshSearchedGroups();
				IsContactSearching = false;
			});
            DeleteCategoryCommand = ReactiveCommand.CreateFromTask<CategoryModel>(DeleteClientGroup);
            // Fire-and-forget: the constructor returns before loading finishes, and views learn
            // the state from LoadedEvent.
            _ = InitializeSafeAsync();
		}

        private async Task InitializeSafeAsync()
        {
            try
            {
                await InitializeAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Reports loaded even after a failure, so the view does not stay in its loading
                // state.
                Loaded(true);
            }
        }

        private async Task SaveSupplier()
        {
            try
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                // A supplier with no company name is not saved; the busy indicator is cleared and
                // the page stays open.
                if (string.IsNullOrEmpty(SupplierLocal.CompanyName))
                {
                    ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                    return;
                }
                if (existingSupplier != null)
                {
                    EditSupplierDto editSupplierDto = new EditSupplierDto();
                    // The edit path copies the supplier into an EditSupplierDto, while the create
                    // path sends SupplierLocal directly.
                    ObjectMapper.Map(SupplierLocal, editSupplierDto);
                    var result=await _supplierAppService.UpdateAsync(editSupplierDto);
                    IsConfirmed = true;
                    if (result is not null)
                    {
                        ServiceNotifications.Instance.RaiseSuppliersListUpdate();
                    }
                }
                else
                {
                    var result=await _supplierAppService.CreateAsync(SupplierLocal);
                    if(result is not null)
                    {
                        ServiceNotifications.Instance.RaiseSuppliersListUpdate();
                    }
                }

                // Runs after both the create and the update path.
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Create Supplier", "Supplier.Supplier.Service");
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                // The page closes only when the save call did not throw; after an exception the
                // busy state is cleared and the page stays open.
                await CancelButton();
            }
            catch(Exception ex) { 
                Console.WriteLine(ex.Message);
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }

        }

        private async Task CancelButton()
        {
            SlidingContentService.Instance.CloseSlidingContent<AddSupplierViewModel>();
        }
        private async Task ClosePage()
        {
            SlidingContentService.Instance.CloseSlidingContent<AddSupplierViewModel>();
        }

        private async Task LoadCountriesAsync()
        {
            CountryList = await ApplicationServiceProvider.CountryAppService.GetAllCountiersAsync();
            if(existingSupplier?.CountryId != null)
            {
                // First throws when no country has the stored id; that exception ends
                // InitializeAsync and is handled in InitializeSafeAsync.
                SelectedCountry = CountryList.First(c => c.Id == existingSupplier?.CountryId);
            }
        }

        #region Logo

        [Reactive]
		public Bitmap UserProfileImage { get; set; }
		[Reactive] 
		public Guid? UserProfilePictureId { get; set; } = null;
		[Reactive]
		public bool IsUserProfileImageSet { get; set; }
		private async Task UploadProfilePicture()
		{
			var options = new FilePickerOpenOptions
			{
				AllowMultiple = false,
				FileTypeFilter = new[]
				{
				new FilePickerFileType("Image files (*.png, *.jpg, *.jpeg)")
				{
					Patterns = new[] { "*.png", "*.jpg", "*.jpeg" }
				}
			}
			};

			// Without a classic desktop lifetime there is no main window to host the picker, so
			// the command does nothing.
			if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
				return;

			var result = await TopLevel.GetTopLevel(desktop.MainWindow!).StorageProvider.OpenFilePickerAsync(options);
			var pickedFile = result.FirstOrDefault();
			if (pickedFile is null) return;
			// The picker path is URI-escaped, so characters such as spaces arrive as %20; LocalPath
			// unescapes them and drops the slash before a Windows drive letter.
			var filePath = pickedFile.Path.LocalPath;

			await using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				// The preview bitmap is built from this stream right away, before the upload
				// starts.
				UserProfileImage = new Bitmap(stream);

                // Waits for an earlier upload to finish so uploads run one at a time and prevPfpId
                // below reads the id that upload stored.
                if(_uploadPfpProcessTask != null)
                    await _uploadPfpProcessTask;
                // The upload runs on a background thread with a second stream, because the first
                // one has already been read into the bitmap.
                _uploadPfpProcessTask = Task.Run(async () =>
                {
                    await using (var pfpStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        var prevPfpId = UserProfilePictureId;
                        // The picker name is URI-escaped, so it is unescaped before it is stored
                        // as the file name.
                        if (await SavePfpToDb(Uri.UnescapeDataString(pickedFile.Name), pfpStream))
                        {
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                // The new id is copied into the supplier on the UI thread, because
                                // SupplierLocal is bound to the view.
                                SupplierLocal.ProfilePictureId = this.UserProfilePictureId;
                            });
                            // The old file is deleted only after the new upload succeeded, so a
                            // failed upload leaves the previous picture in place.
                            if (prevPfpId != null)
                                DeletePreviousPfp(prevPfpId!.Value);
                        }
                    }
                });
            }
		}

		/// <summary>
		/// Reads the whole stream into memory and uploads it with a fixed description. It returns
		/// false when the service returns null; on success it stores the new file id in
		/// UserProfilePictureId.
		/// </summary>
		private async Task<bool> SavePfpToDb(string fileName, Stream fileStream)
		{
			var bytes = await fileStream.ToByteArrayAsync();
            

            var savedFile
		= await _filesService.UploadFile(fileName, "Supplier Profile Picture", bytes);

			if (savedFile == null)
			{
				return false;
			}

			this.UserProfilePictureId = savedFile.Id;

			return true;
		}

		/// <summary>
		/// async void, so the caller does not wait for the delete and cannot observe its
		/// exceptions.
		/// </summary>
		private async void DeletePreviousPfp(Guid id)
		{
			await _filesService.DeleteFile(id);
		}

		private async Task LoadProfilePictureAsync()
		{
			var pfpId = existingSupplier?.ProfilePictureId;
			if (pfpId == null)
			{
                return;
			}
			try
			{
				var pfp = await _filesService.GetFile(pfpId.Value);
				if (pfp == null)
				{
					// A missing file is turned into an exception so it is handled by the same
					// catch as a failed fetch.
					throw new Exception();
				}
				UserProfileImage = new Avalonia.Media.Imaging.Bitmap(StreamBytesConvert.ToStream(pfp.Content));
			}
			catch (Exception ex)
			{
				// Clears the link to a picture that could not be loaded, so a later save sends no
				// picture id.
				SupplierLocal.ProfilePictureId = null;
            }
		}

        #endregion

        #region Category

		[Reactive] public CategoryModel SelectedCategory { get; set; }
		[Reactive] public string SearchCategoryText { get; set; }
		[Reactive] public bool IsContactSearching { get; set; } = false;

		[Reactive] public ObservableCollection<CategoryModel> SearchedCategories { get; set; }
		[Reactive] public bool IsCategoryPopupOpen { get; set; } = false;
		[Reactive] public bool IsThereSelectedCategory { get; set; } = false;

		[Reactive] public bool IsOpenAddEditCategoryView { get; set; } = false;
		[Reactive] public AddEditCategoryViewModel AddEditCategoryVm { get; set; }
		public ReactiveCommand<Unit, Unit> OpenAddCategoryViewCommand => ReactiveCommand.Create(OpenAddContactGroupView);
		public ReactiveCommand<CategoryModel, Unit> OpenEditContactGroupViewCommand => ReactiveCommand.Create<CategoryModel>(OpenEditContactGroupView);
		public ReactiveCommand<CategoryModel, Unit> DeleteCategoryCommand { get; }
		/// <summary>
		/// Full category list from the server; SearchedCategories is a filtered copy rebuilt from
		/// it.
		/// </summary>
		private List<CategoryModel> _categories = new List<CategoryModel>();

		/// <summary>
		/// Rebuilds the list from the service, wraps each DTO in a CategoryModel, and then
		/// reapplies the current search filter.
		/// </summary>
		private async Task ReloadCategories()
		{
			var categories = await ApplicationServiceProvider.SupplierAppService.GetAllCategoriesAsync();
			_categories.Clear();
			foreach (var category in categories)
			{
				_categories.Add(new CategoryModel
				{
					Name = category.Name,
					Dto = category
				});
			}
			await RefreshSearchedGroups();
		}

		private async Task LoadAllCategoriesAsync()
		{
			await ReloadCategories();
            	if (existingSupplier?.CategoryId != null)
                {
                    // Matches by DTO id; when the stored category no longer exists, the supplier's
                    // CategoryId is cleared.
                    SelectedCategory = _categories.FirstOrDefault(g => g.Dto.Id == existingSupplier.CategoryId);
                    if (SelectedCategory == null)
                        SupplierLocal.CategoryId = null;
                }

        }

        private void OpenAddContactGroupView()
        {
            AddEditCategoryVm.IsEdit = false;
            // A fresh empty model puts the shared editor into create mode.
            AddEditCategoryVm.Category = new CategoryModel();
            IsOpenAddEditCategoryView = true;
        }

		public async Task SelectCategory(CategoryModel category)
		{
			SelectedCategory = category;
		}
		private void OpenEditContactGroupView(CategoryModel group)
        {
            AddEditCategoryVm.IsEdit = true;
            AddEditCategoryVm.Category = group;
            IsOpenAddEditCategoryView = true;
        }

        public void CloseAddEditCategoryView()
        {
            // Called when the editor closes; nothing reloads unless the editor reports a save.
            IsOpenAddEditCategoryView = false;
            if (!AddEditCategoryVm.IsSaved) return;
            // Not awaited, so the rename below can run before the reload completes.
            ReloadCategories();
            if (!AddEditCategoryVm.IsEdit) return;
            // After an edit of the selected category, the name is updated in place so the
            // selection shows the new name.
            if (SelectedCategory != null && AddEditCategoryVm.Category.Dto.Id == SelectedCategory.Dto.Id)
            {
                SelectedCategory.Name = AddEditCategoryVm.Category.Name;
            }
        }

		private async Task DeleteClientGroup(CategoryModel category)
		{
			await ApplicationServiceProvider.SupplierAppService.DeleteCategoryAsync(category.Dto);
			ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Group", "Group.Group.Service");

			// Removes the item from the local list instead of reloading from the server.
			_categories.Remove(category);
			await RefreshSearchedGroups();

			// The selection is matched by name here, unlike the id match used while loading.
			if (SelectedCategory?.Name == category.Name)
			{
				SelectedCategory = null;
			}
		}

		/// <summary>
		/// Runs synchronously and returns a completed task. With no search text, every category is
		/// shown. Otherwise it keeps names that contain the text in any case, so "ele" matches
		/// "Electronics".
		/// </summary>
		private Task RefreshSearchedGroups()
		{
			if (string.IsNullOrEmpty(SearchCategoryText))
			{
				SearchedCategories = new ObservableCollection<CategoryModel>(_categories);
			}
			else
			{
				var filteredContacts = _categories.Where(p => p.Name.Contains(SearchCategoryText, StringComparison.OrdinalIgnoreCase));
				SearchedCategories = new ObservableCollection<CategoryModel>(filteredContacts);
			}

			return Task.CompletedTask;
		}

		#endregion

        public bool IsLoaded { get; set; }

        public async Task InitializeAsync()
        {
			// Order matters: LoadSupplier sets existingSupplier and SupplierLocal, which the
			// picture, category and country steps read.
			Loaded(false);
			await LoadSupplier();
            await LoadProfilePictureAsync();
            await LoadAllCategoriesAsync();
			await LoadCountriesAsync();
            Loaded(true);
		}

        private async Task LoadSupplier()
        {
            // Starts from an empty supplier for create mode; in edit mode it is replaced by the
            // fetched one.
            SupplierLocal = new Supplier();
            if (existingSupplierId.HasValue)
            {
                SupplierLocal = await _supplierAppService.GetByIdAsync(existingSupplierId);
                // existingSupplier is set only when the fetch returns a supplier, so a null result
                // leaves SupplierLocal null and the page in create mode.
                if (SupplierLocal != null)
                    existingSupplier = SupplierLocal;
            }
        }

        /// <summary>
        /// Stores the state and raises LoadedEvent with the same value, so listeners get false when
        /// loading starts and true when it ends.
        /// </summary>
        public void Loaded(bool isLoaded)
        {
            IsLoaded = isLoaded;
            LoadedEvent?.Invoke(this, IsLoaded);
        }

        public event EventHandler<bool> LoadedEvent;
    }
}
