/*
 * Represents one local on the locals-and-parking page. It starts as Available with a default size
 * of 100. Size edits, removal and renaming are handed to the parent page.
 */
using CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;
using CytaVex.Projects;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class LocalModel : ReactiveObject
{
    private AddEditProjectLocalAndParkingViewModel _parentVm;
    private Guid _id;

    public LocalModel(AddEditProjectLocalAndParkingViewModel parentVm, string name, double size = 100)
    {
        _parentVm = parentVm;
        Name = name;
        Size = size;
        Status = Status.Available;


        // Skip(1) drops the value present at subscription, so only later size edits call
        // PopulateSizeToOtherLocals, not the size set just above.
        this.WhenAnyValue(l => l.Size)
            .Skip(1)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                _parentVm.PopulateSizeToOtherLocals(this);
            });

    }

    public Guid Id
    {
        // An empty id is replaced by a new Guid on first read and kept, so every read returns the
        // same id.
        get => _id == Guid.Empty ? _id = Guid.NewGuid() : _id;
        set => _id = value;
    }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public Status Status { get; set; }

    [Reactive]
    public double? Size { get; set; }

    /// <summary>
    /// A new command is built on each read of this property.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RemoveCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        await _parentVm.RemoveLocal(this);
    });

    public ReactiveCommand<Unit, Unit> RenameCommand => ReactiveCommand.Create((() =>
    {
        _parentVm.RenameLocal(this);
    }));
}
