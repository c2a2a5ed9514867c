/*
 * Backs a dialog that adds or edits one apartment setting, where the setting's Type decides which
 * of three application services stores it. The constructor copies an optional existing record into
 * a fresh working DTO that the form edits, and sets the heading from whether that record already
 * has a name. Saving goes through CreateSettingType, which raises the shared busy flag for the
 * duration, closes the window on success and writes an audit entry. LoadFacadeList and
 * DeleteFacade call the facade service directly and do not touch the form.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Media.Imaging;
using System.IO;
using Avalonia;
using Avalonia.Media;
using cytaVex.Enums;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using System.Net.Mail;
using Abp.Extensions;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentSettings;
using cytaVex.Users.Dto;
using cytaVex.apps.MVVM.ViewModels;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddEditApartmentViewModels;

public class AddEditApartmentViewModel:ViewModelBase
{
    #region Properties
    
    /// <summary>
    /// Working copy the form edits; it is always a new instance, so edits never change the DTO
    /// passed to the constructor.
    /// </summary>
    [Reactive] public GetAppartmentSettingShortDto CreateApartmentFacadeDto { get; set; }
    [Reactive] public string Heading { get; set; }
    
    public ReactiveCommand<Window, Unit> CreateFacadeCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public string UrlPathSegment { get; }
    public IScreen? HostScreen { get; }


    #endregion
    #region Constructor

    public AddEditApartmentViewModel(GetAppartmentSettingShortDto existingAppartmentFacadeDto=null)
    {
        CreateApartmentFacadeDto = new GetAppartmentSettingShortDto();
        if (existingAppartmentFacadeDto!=null)
        {
            // A named record counts as an edit; a null or empty name means a new setting of the
            // given Type, e.g. Type Mode with no name gives "Add Mode Setting".
            if (!string.IsNullOrEmpty(existingAppartmentFacadeDto.Name))
            {
                Heading = $"Edit {existingAppartmentFacadeDto.Type} Setting";
            }
            else
            {
                Heading = $"Add {existingAppartmentFacadeDto.Type} Setting";
            }
            CreateApartmentFacadeDto.Id = existingAppartmentFacadeDto.Id;
            CreateApartmentFacadeDto.Name = existingAppartmentFacadeDto.Name;
            CreateApartmentFacadeDto.Description = existingAppartmentFacadeDto.Description;
            CreateApartmentFacadeDto.Description = existingAppartmentFacadeDto.Description;
            CreateApartmentFacadeDto.Type = existingAppartmentFacadeDto.Type;
        }
        CreateFacadeCommand = ReactiveCommand.Create<Window>( CreateSettingType);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
    }

    #endregion
    #region Methods

    public async Task<List<GetAppartmentSettingShortDto>> LoadFacadeList()
    {
       return await ApplicationServiceProvider.ApartmentFacadeAppService.GetAllFacadeShortListAsync();
         
    }

    /// <summary>
    /// The audit entry is written only when the delete succeeds; any exception is swallowed, and
    /// the busy flag is cleared afterwards either way.
    /// </summary>
    public async Task DeleteFacade(GetApartmentFacadeDto facadeDto)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        try
        {
            await ApplicationServiceProvider.ApartmentFacadeAppService.DeleteAsync(
                new Abp.Application.Services.Dto.EntityDto<Guid>(facadeDto.Id));
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Facade", "Facade.Facade.Service");
        }
        catch (Exception e)
        {
        }

        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }

    /// <summary>
    /// Declared async void, so the command cannot await it and a failure shows only as the window
    /// staying open.
    /// </summary>
    public async void CreateSettingType(Window window)
    {
        
        try
        {
            
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            // The window closes only after the matching service call completes; if Type matches
            // none of the three branches, nothing is saved, the window stays open and the audit
            // entry below is still written.
            if (CreateApartmentFacadeDto.Type == EnumAppartmentSetting.Facade)
            {
                        
                await ApplicationServiceProvider.ApartmentFacadeAppService.AddOrUpdateAsync(CreateApartmentFacadeDto);
                        
                
                window.Close();
            }else if (CreateApartmentFacadeDto.Type == EnumAppartmentSetting.Mode)
            {
                
                
                await ApplicationServiceProvider.ModeAppService.AddOrUpdateAsync(CreateApartmentFacadeDto);
                
                
                window.Close();
            }

            else if (CreateApartmentFacadeDto.Type == EnumAppartmentSetting.Type)
            {
            
           
                        
                
                await ApplicationServiceProvider.ApartmentTypeAppService.AddOrUpdateAsync(CreateApartmentFacadeDto);;
                
                
                window.Close();
            }
            ApplicationServiceProvider.UserAppService.SaveAuditLogs($"Create {CreateApartmentFacadeDto.Type}", "Facade.Facade.Service");
        }
        catch (Exception e)
        {
            // On any exception the audit entry is skipped and the window stays open; the finally
            // block still clears the busy flag.
            return;
        }
        finally
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }
        
    private void CancelButton(Window window)
    {
        window.Close();
    }

    #endregion
   
}
