using Avalonia.Media;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.Models;

/// <summary>A tag offered on the supplier form, with its colour and whether the supplier carries it.</summary>
public class SupplierTagModel : ReactiveObject
{
    public TagDto Dto { get; set; }
    public IBrush Color { get; set; }
    [Reactive] public bool IsSelected { get; set; }
}
