/*
 * Represents one parking spot on the locals-and-parking page. It starts as Available and has its
 * own name.
 */
using System.Reactive;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;
using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class ParkingModel : ReactiveObject
{
    private readonly AddEditProjectLocalAndParkingViewModel _parentVm;
    private Guid _id;
    
    public ParkingModel(AddEditProjectLocalAndParkingViewModel parentVm, string name)
    {
        _parentVm = parentVm;
        Name = name;
        Status = Status.Available;
    }

    public Guid Id
    {
        // An empty id is replaced by a new Guid on first read and kept, so an unsaved spot still
        // has a stable id.
        get => _id == Guid.Empty ? _id = Guid.NewGuid() : _id;
        set => _id = value;
    }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public Status Status { get; set; }

    /// <summary>
    /// Renaming is left to the parent page, which receives this instance.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RenameCommand => ReactiveCommand.Create((() =>
    {
        _parentVm.RenameParking(this);
    }));
}
