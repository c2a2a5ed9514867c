/*
 * Represents one apartment on a floor in the project add/edit screens, built blank with defaults,
 * from a loaded apartment dto with the master view model, or from a dto with only its parent
 * floor. The first two paths wire it to the master view model: edits to size, price, type, facade
 * or mode selection are reported through ApartmentPropertiesChanged, and the master's
 * ApartmentPropertiesChangedEvent copies those values into matching apartments when auto-fill is
 * on. The shared IsCurrentlyPopulating flag mutes that reporting while values are loaded or
 * copied, so copied changes do not echo back. A throttled search text filters the mode list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CytaVex.Domain;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;

namespace CytaVex.Modules.Promotions.Models;

public class ApartmentModel : ReactiveObject, IHasConcurrencyToken
{
    /// <summary>
    /// Position of the apartment within its floor, used to find the apartments on other floors that
    /// auto-fill should update.
    /// </summary>
    [Reactive] public int MyIndexInFloorsCount { get; set; }
    public ObservableCollection<ApartmentModeModel> Modes = [];

    private AddEditProjectViewModel _masterParentVm;
    private FloorModel _parentVm;

    /// <summary>
    /// Set while the constructors or the auto-fill handler write values, so the property
    /// subscriptions and the reference price handler ignore those writes.
    /// </summary>
    public bool IsCurrentlyPopulating;

    public ApartmentModel(AddEditProjectViewModel masterParentVm, FloorModel parentVm, string name,
        int myIndexInFloorsCount)
    {
        IsCurrentlyPopulating = true;
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        MyIndexInFloorsCount = myIndexInFloorsCount;
        
        Name = name;
        Status = Status.SALE_OPEN;
        Size = 100;
        Price = _masterParentVm.BasicFieldsPageVm.ReferencePriceByM2;
        
        // Each apartment gets its own wrappers around the master's mode dtos, all starting
        // unselected.
        Modes = new ObservableCollection<ApartmentModeModel>(masterParentVm.Modes.Select(modeDto => new ApartmentModeModel { Name = modeDto.Name, Dto = modeDto }));

        InitializeModel();
        IsCurrentlyPopulating = false;
    }

    public ApartmentModel(AddEditProjectViewModel masterParentVm, FloorModel parentVm, GetApartmentDto apartmentDto,
        int myIndexInFloorsCount)
    {
        IsCurrentlyPopulating = true;
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        MyIndexInFloorsCount = myIndexInFloorsCount;

        Id = apartmentDto.Id;
        RowVersion = apartmentDto.RowVersion;
        
        Name = apartmentDto.Name;
        Description = apartmentDto.Description;
        Status = apartmentDto.Status;

        IsThereClient = apartmentDto.Client != null;
            
        if (apartmentDto.Client != null)
        {
            ClientName = apartmentDto.Client.FirstName + " " + apartmentDto.Client.LastName;
        }
        
        Size = apartmentDto.Size;
        Price = apartmentDto.Price;
        // List.IndexOf gives -1 when the dto's facade id is not among the master's facades; the
        // type index on the next line works the same way.
        SelectedFacadeIndex = _masterParentVm.Facades.Select(f => f.Id).ToList().IndexOf(apartmentDto.ApartmentFacadeId);
        SelectedTypeIndex = _masterParentVm.Types.Select(f => f.Id).ToList().IndexOf(apartmentDto.ApartmentTypeId);
        
        Modes = new ObservableCollection<ApartmentModeModel>(masterParentVm.Modes.Select(modeDto => new ApartmentModeModel { Name = modeDto.Name, Dto = modeDto }));
        
        // Marks each wrapper whose dto id matches one of the apartment's saved modes; mode ids
        // with no matching wrapper are skipped.
        foreach (ApartmentMode mode in apartmentDto.ApartmentModes)
        {
            if (mode == null)
            {
                return;
            }
            var index = Modes.Select(m => m.Dto.Id).ToList().IndexOf(mode.ModeId);
            if (index >= 0)
            {
                Modes[index].IsSelected = true;
            }
        }

        InitializeModel();
        IsCurrentlyPopulating = false;
    }

    /// <summary>
    /// Built without a master view model, so Types and Facades fall back to empty lists and
    /// InitializeModel, with its subscriptions, is not run.
    /// </summary>
    public ApartmentModel(FloorModel parentVm, GetApartmentDto apartmentDto, int myIndexInFloorsCount)
    {
        IsCurrentlyPopulating = true;
        _parentVm = parentVm;
        MyIndexInFloorsCount = myIndexInFloorsCount;

        Dto = apartmentDto;
        RowVersion = apartmentDto.RowVersion;
        
        Id = apartmentDto.Id;
        RowVersion = apartmentDto.RowVersion;
        
        Name = apartmentDto.Name;
        Description = apartmentDto.Description;
        Status = apartmentDto.Status;

        IsThereClient = apartmentDto.Client != null;
            
        if (apartmentDto.Client != null)
        {
            ClientName = apartmentDto.Client.FirstName + " " + apartmentDto.Client.LastName;
        }
        
        Size = apartmentDto.Size;
        Price = apartmentDto.Price;
    }

    private void InitializeModel()
    {
        // When the project's reference price per m2 changes, the apartment's price is overwritten
        // with it, except during population.
        _masterParentVm.BasicFieldsPageVm.ReferencePriceChangedEvent += (_, _) =>
        {
            if (IsCurrentlyPopulating)
            {
                return;
            }

            Price = _masterParentVm.BasicFieldsPageVm.ReferencePriceByM2;
        };

        LoadSelectedModes();
        SubscribeToProperties();
    }
    
    private void SubscribeToProperties()
    {
        this.WhenAnyValue(x => x.SearchModeText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                IsModeSearching = true;
                await RefreshSearchedModess();
                IsModeSearching = false;
            });
        
        this.WhenAnyValue(x => x.SelectedModesCount)
            .Subscribe(_ =>
            {
                IsThereAnySelectedMode = SelectedModesCount > 0;
            });
        
        // WhenAnyValue emits the current values as soon as it is subscribed; that happens inside
        // the constructor while IsCurrentlyPopulating is still true, so the first emission is not
        // reported.
        this.WhenAnyValue(
                x => x.Size,
                x => x.Price,
                x => x.SelectedTypeIndex,
                x => x.SelectedFacadeIndex)
            .Subscribe(_ =>
            {
                if (IsCurrentlyPopulating)
                {
                    return;
                }
                _masterParentVm.ApartmentPropertiesChanged(this);
            });

        // Copies another apartment's values only when auto-fill is on, the position index matches,
        // and the bloc matches unless cross-bloc auto-fill is on. For example, editing the
        // apartment at index 2 updates index 2 on the other floors.
        _masterParentVm.ApartmentPropertiesChangedEvent += (sender, updatedApartment) =>
        {
            if (!_masterParentVm.IsAutoFillEnabled)
            {
                return;
            }
            if (updatedApartment.MyIndexInFloorsCount != MyIndexInFloorsCount)
            {
                return;
            }

            if (!_masterParentVm.IsAutoFillBetweenBlocsEnabled && updatedApartment.BlocId != BlocId)
            {
                return;
            }
            
            IsCurrentlyPopulating = true;
            Size = updatedApartment.Size;
            Price = updatedApartment.Price;
            SelectedTypeIndex = updatedApartment.SelectedTypeIndex;
            SelectedFacadeIndex = updatedApartment.SelectedFacadeIndex;
            // Assigns the same collection instance, so afterwards both apartments hold the same
            // mode wrapper objects.
            Modes = updatedApartment.Modes;
            // Recounts the selection; because IsCurrentlyPopulating is true here, the change is
            // not reported again to the master.
            ModesSelectionCountChanged();
            IsCurrentlyPopulating = false;
        };
    }
    
    public Guid BlocId => _parentVm.BlocId;
    public Guid FloorId => _parentVm.Id;

    private Guid _id = Guid.Empty;
    /// <summary>
    /// Creates a new Guid on first read when none was set, then keeps returning it, so an unsaved
    /// apartment has a stable id.
    /// </summary>
    public Guid Id
    {
        get
        {
            if (_id != Guid.Empty)
            {
                return _id;
            }

            return _id = Guid.NewGuid();
        }
        set => _id = value;
    }

    public GetApartmentDto Dto { get; set; }

    public byte[] RowVersion { get; set; }
    
    [Reactive] public string Name { get; set; }
    [Reactive] public string? Description { get; set; }
    [Reactive] public Status Status { get; set; }
    
    [Reactive] public string? ClientName { get; set; }
    [Reactive] public bool IsThereClient { get; set; }
    
    [Reactive] public double? Size { get; set; }
    [Reactive] public decimal? Price { get; set; }
    [Reactive] public int SelectedTypeIndex { get; set; }
    [Reactive] public int SelectedFacadeIndex { get; set; }

    /// <summary>
    /// The null-conditional covers apartments built without a master view model.
    /// </summary>
    public List<GetApartmentTypeDto> Types => _masterParentVm?.Types ?? [];
    public List<GetApartmentFacadeDto> Facades => _masterParentVm?.Facades ?? [];

    public ReactiveCommand<Unit, Unit> RemoveApartmentCommand =>
        ReactiveCommand.CreateFromTask(async () => { await _parentVm.RemoveApartment(this); });
    
    public ReactiveCommand<Unit, Unit> RenameApartmentCommand => ReactiveCommand.Create(() =>
        {
            _masterParentVm?.OpenRenameUnit("RenameApartment", Name, (renamed) => { Name = renamed; });
        });

    public ReactiveCommand<Unit, Unit> MergeApartmentCommand =>
        ReactiveCommand.CreateFromTask(async () => await _masterParentVm.BlocsFloorsAndApartmentsPageVm.MergeApartment(this));
    
    #region Params
    [Reactive] public string? SearchModeText { get; set; }
    [Reactive] private ObservableCollection<ApartmentModeModel> SearchedModes { get; set; }
    [Reactive] public int SelectedModesCount { get; set; }
    [Reactive] public bool IsThereAnySelectedMode { get; set; }
    [Reactive] public bool IsModeSearching { get; set; }
    #endregion
    
    /// <summary>
    /// Called after a mode is toggled, at initialization and after auto-fill; it reports to the
    /// master only outside population.
    /// </summary>
    public void ModesSelectionCountChanged()
    {
        SelectedModesCount = Modes
            .Count(x => x.IsSelected);

        if (!IsCurrentlyPopulating)
        {
            _masterParentVm.ApartmentPropertiesChanged(this);
        }
    }

    private void LoadSelectedModes()
    {
        ModesSelectionCountChanged();
    }
    
    /// <summary>
    /// Empty text shows every mode; otherwise it keeps modes whose name contains the text
    /// regardless of case, so "bal" matches "Balcony".
    /// </summary>
    private Task RefreshSearchedModess()
    {
        if (string.IsNullOrEmpty(SearchModeText))
        {
            SearchedModes = new ObservableCollection<ApartmentModeModel>(Modes);
            return Task.CompletedTask;            
        }

        var filtered = Modes
            .Where(p => p.Name.Contains(SearchModeText, StringComparison.OrdinalIgnoreCase));

        SearchedModes = new ObservableCollection<ApartmentModeModel>(filtered);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a new list, so callers can change it without affecting Modes.
    /// </summary>
    public List<ApartmentModeModel> GetAllSelectedModes() => Modes
        .Where(m => m.IsSelected)
        .ToList();

    /// <summary>
    /// Deferred asynchronous actions kept on the apartment; nothing in this class adds to or runs
    /// them.
    /// </summary>
    public List<Func<Task>> PendingActions { get; set; } = [];
}
