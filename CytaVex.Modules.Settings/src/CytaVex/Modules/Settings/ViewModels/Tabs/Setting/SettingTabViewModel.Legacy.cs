/*
 * View model for a settings tab that keeps three lists of apartment settings (facade, mode and
 * type), each fetched from its application service and sorted newest first. Add and edit commands
 * open the same dialog, and the delete command shows a confirmation interaction whose callback is
 * DeleteSettingAsync. After a dialog or interaction finishes, LoadSettings reloads only the list
 * matching the setting's Type, so the view sees a newly created collection. The constructor starts
 * loading all three lists without waiting for them to finish.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Runtime.Validation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Enums;
using cytaVex.Modules.Clients.Services.Data;
using cytaVex.Modules.Settings.Views.Tabs.AddEditAppartmentSettings;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.Setting;

public class SettingTabViewModel : ViewModelBase
{
    private ObservableCollection<GetAppartmentSettingShortDto> _facidSettingList;
    private ObservableCollection<GetAppartmentSettingShortDto> _typeSettingList;
    private ObservableCollection<GetAppartmentSettingShortDto> _modeSettingList;

    public SettingTabViewModel()
    {
        ShowSettingDeleteDialog = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();

        // The string parameter goes through Convert.ToInt16 and then Enum.ToObject, so "2" becomes
        // the enum value whose underlying number is 2. A non-numeric string throws
        // FormatException. A number with no enum member still passes and later makes LoadSettings
        // throw. An Id of Guid.Empty is sent instead of an existing id.
        OpenAddNewSettingCommand = ReactiveCommand.CreateFromTask<string>(async x =>
            await DoShowCreateOrUpdateDialogBox(new GetAppartmentSettingShortDto
            {
                Id = Guid.Empty,
                Type = (EnumAppartmentSetting)Enum.ToObject(typeof(EnumAppartmentSetting), Convert.ToInt16(x))
            }));
        EditNewSettingCommand =
            ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(async x =>
                await DoShowCreateOrUpdateDialogBox(x));
        DeleteSettingCommand =
            ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(async x =>
            {
                // The delete call is handed to the delete window as a callback and is not run
                // here. The reload after Handle runs whatever the window did.
                var deleteWindowViewModel = new DeleteWindowViewModel(() => DeleteSettingAsync(x), null, true);
                await ShowSettingDeleteDialog.Handle(deleteWindowViewModel);
                await LoadSettings(x.Type);
            });
        // The task is not awaited, so the three lists stay null until their service calls return,
        // and any exception from them is not observed here.
        LoadSettings(EnumAppartmentSetting.All);
    }

    /// <summary>
    /// Each setter replaces the whole collection and raises a change notification, which bindings
    /// need because LoadSettings assigns a new instance rather than editing the old one.
    /// </summary>
    [Reactive]
    public ObservableCollection<GetAppartmentSettingShortDto> FacadeSettingList
    {
        get { return _facidSettingList; }
        set { this.RaiseAndSetIfChanged(ref _facidSettingList, value); }
    }
    
    [Reactive]
    public ObservableCollection<GetAppartmentSettingShortDto> TypeSettingList
    {
        get { return _typeSettingList; }
        set { this.RaiseAndSetIfChanged(ref _typeSettingList, value); }
    }
    
    [Reactive]
    public ObservableCollection<GetAppartmentSettingShortDto> ModeSettingList
    {
        get { return _modeSettingList; }
        set { this.RaiseAndSetIfChanged(ref _modeSettingList, value); }
    }

    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowSettingDeleteDialog { get; }

    public ReactiveCommand<string,Unit> OpenAddNewSettingCommand { get; set; }
    public ReactiveCommand<GetAppartmentSettingShortDto,Unit> EditNewSettingCommand { get; set; }
    public ReactiveCommand<GetAppartmentSettingShortDto,Unit> DeleteSettingCommand { get; set; }
    
    public async Task DeleteSettingAsync(GetAppartmentSettingShortDto request)
    {
        // The busy flag is set before any service call and cleared at the end. The catch below
        // lets the reset run even when a deletion or the Id cast throws.
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        try
        {
            // The Type checks are separate ifs and not a switch. A request whose Type is All or
            // matches none of them deletes nothing but still toggles the busy flag.
            if (request.Type == EnumAppartmentSetting.Facade)
            {
                await ApplicationServiceProvider.ApartmentFacadeAppService.DeleteAsync(new EntityDto<Guid>((Guid)request.Id));
                // The audit entry is written only after DeleteAsync completes, so a failed delete
                // leaves no log.
                ApplicationServiceProvider.UserAppService.SaveAuditLogs($"Delete Facade", "Facade.Facade.Service");
            }
            
            if (request.Type == EnumAppartmentSetting.Mode)
            {
                await ApplicationServiceProvider.ModeAppService.DeleteAsync(new EntityDto<Guid>((Guid)request.Id));
                ApplicationServiceProvider.UserAppService.SaveAuditLogs($"Delete Mode", "Mode.Mode.Service");
            }
            
            if (request.Type == EnumAppartmentSetting.Type)
            {
                await ApplicationServiceProvider.ApartmentTypeAppService.DeleteAsync(new EntityDto<Guid>((Guid)request.Id));
                ApplicationServiceProvider.UserAppService.SaveAuditLogs($"Delete Type", "Type.Type.Service");
            }
        }
        catch (Exception e)
        {
            
        }
        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }

    private async Task DoShowCreateOrUpdateDialogBox(GetAppartmentSettingShortDto setting)
    {
        // The dialog is built before the lifetime check. If the app is not a classic desktop
        // lifetime, the method returns without showing it or reloading.
        var dialog = new AddEditAppartmentSetting(setting);
        
        if (Avalonia.Application.Current.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
       
        await dialog.ShowDialog(desktop.MainWindow);
        
        // This reloads only the list for this setting's Type, after the modal dialog closes.
        await LoadSettings(setting.Type);
    }
    
    /// <summary>
    /// All reloads the three lists one after another: facade, then mode, then type. Facade, Mode
    /// and Type each reload one list, and any other value throws. Every list is rebuilt ordered by
    /// CreationTime, newest first.
    /// </summary>
    public async Task LoadSettings(EnumAppartmentSetting setting)
    {
        if (setting == EnumAppartmentSetting.All)
        {
            var facade = await ApplicationServiceProvider.ApartmentFacadeAppService.GetAllFacadeShortListAsync();
            FacadeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(facade.OrderByDescending(f => f.CreationTime));

            var mode = await ApplicationServiceProvider.ModeAppService.GetAlModeShortListAsync();
            ModeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(mode.OrderByDescending(m => m.CreationTime));

            var type = await ApplicationServiceProvider.ApartmentTypeAppService.GetAllTypeShortListAsync();
            TypeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(type.OrderByDescending(t => t.CreationTime));
            
            return;
        }

        switch (setting)
        {
            case EnumAppartmentSetting.Facade:
                var facades = await ApplicationServiceProvider.ApartmentFacadeAppService.GetAllFacadeShortListAsync();
                FacadeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(facades.OrderByDescending(f => f.CreationTime));
                break;
            case EnumAppartmentSetting.Mode:
                var modes = await ApplicationServiceProvider.ModeAppService.GetAlModeShortListAsync();
                ModeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(modes.OrderByDescending(m => m.CreationTime));
                break;
            case EnumAppartmentSetting.Type:
                var types = await ApplicationServiceProvider.ApartmentTypeAppService.GetAllTypeShortListAsync();
                TypeSettingList = new ObservableCollection<GetAppartmentSettingShortDto>(types.OrderByDescending(t => t.CreationTime));
                break;
            default:
                // This is reached by enum values produced through Enum.ToObject that match none of
                // the cases above.
                throw new ArgumentOutOfRangeException(nameof(setting), $"Unhandled setting: {setting}");
        }
    }
}
