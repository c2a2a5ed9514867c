/*
 * Shows and saves the company settings, including a logo read from a local image path.
 * LoadCompanySettingsData fetches the settings DTO from the configuration service and, when its
 * ImageUrl names an existing file, loads that file as the logo. UploadCompanySettingImage lets the
 * user pick an image and only puts its path on the DTO and the preview. Nothing is stored until
 * UpdateCommand runs UpdateCompany, which sends the whole DTO back to the service.
 * ImageStackVisible and AddLogoStackVisible are always set as opposites: one shows the logo, the
 * other the prompt to add one.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Configuration.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings
{
    public class CompanySettingsTabViewModel : ViewModelBase
    {
        [Reactive]
        public CompanySettingDto? CompanySettingDto { get; set; }

        [Reactive]
        public Bitmap? LogoImageSource { get; set; }

        [Reactive]
        public bool ImageStackVisible { get; set; }

        [Reactive]
        public bool AddLogoStackVisible { get; set; }

        public ICommand UploadImageCommand { get; }
        public ICommand UpdateCommand { get; }


        public CompanySettingsTabViewModel()
        {
            // A blank DTO is set first, so bindings and the ImageUrl check below have an object
            // before the service answers.
            CompanySettingDto = new CompanySettingDto();
            ImageStackVisible = false;
            AddLogoStackVisible = true;

            UpdateCommand = ReactiveCommand.Create(UpdateCompany);
            UploadImageCommand = ReactiveCommand.Create(UploadCompanySettingImage);

            // Not awaited, so the check below sees whichever DTO is present at that moment;
            // LoadCompanySettingsData sets the stacks itself when it finds the logo file.
            LoadCompanySettingsData();

            if (CompanySettingDto.ImageUrl == null )
            {
                ImageStackVisible = false;
                AddLogoStackVisible = true;
            }
            else
            {
                ImageStackVisible = true;
                AddLogoStackVisible = false;
            }

        }
        


        //########################## Load Data

        public async Task LoadCompanySettingsData()
        {
            // The service result may be null, hence the null-conditional access; if ImageUrl is
            // set but the file is missing, the logo and stacks are left as they were.
            CompanySettingDto = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            if (CompanySettingDto?.ImageUrl != null)
            {
                var imagePath = CompanySettingDto.ImageUrl;

                if (File.Exists(imagePath))
                {
                    var image = new Bitmap(imagePath);

                    LogoImageSource = image;

                    // The logo file exists: show the image stack
                    ImageStackVisible = true;
                    AddLogoStackVisible = false;
                }
            }
        }

        /// <summary>
        /// async void: the caller cannot await completion, so an error from the service is handed
        /// to ReactiveUI's exception handler rather than dropped.
        /// </summary>
        public async void UpdateCompany()
        {
            try
            {
                await ApplicationServiceProvider.ConfigurationAppService.ComapnySetting(CompanySettingDto);
             
            }
            catch (Exception ex)
            {
                RxApp.DefaultExceptionHandler.OnNext(ex);
            }
        }



        public async void UploadCompanySettingImage()
        {
            // Open a file dialog to select an image
            var openFileDialog = new OpenFileDialog
            {
                Filters =
                {
                    new FileDialogFilter { Name = "Images", Extensions = { "jpg", "jpeg", "png" } }
                }
            };

            // The main window of a classic desktop lifetime owns the dialog; under any other
            // lifetime the cast yields null and null is passed.
            var parentWindow = (Avalonia.Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var result = await openFileDialog.ShowAsync(parentWindow);

            if (result != null && result.Length > 0)
            {
                // Read the image from the selected file
                using (var fileStream = new FileStream(result[0], FileMode.Open, FileAccess.Read))
                {
                    Bitmap bitmap;
                    // Decoding the image doubles as a check: if Bitmap throws, the method returns
                    // and the DTO keeps its previous path.
                    try
                    {
                        bitmap = new Bitmap(fileStream); // Convert to Bitmap
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    
                    // Only the path is stored, so the saved setting points at the original file;
                    // if that file is later moved or deleted, LoadCompanySettingsData shows no
                    // logo.
                    CompanySettingDto.ImageUrl = result[0]; // Store the image path

                    if (string.IsNullOrEmpty(CompanySettingDto.ImageUrl))
                    {
                        ImageStackVisible = false;
                        AddLogoStackVisible = true;
                    }
                    else
                    {
                        ImageStackVisible = true; // Show image stack
                        AddLogoStackVisible = false; // Hide add logo stack

                        LogoImageSource = bitmap;
                    }
                }
            }
        }

    }
}
