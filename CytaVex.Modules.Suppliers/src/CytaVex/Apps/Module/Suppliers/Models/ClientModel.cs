using Avalonia.Media.Imaging;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.Models;

/// <summary>A client linked to a supplier: its record, whether it is picked, and its picture once loaded.</summary>
public class ClientModel : ReactiveObject
{
    [Reactive] public GetClientDto? Dto { get; set; }
    [Reactive] public bool IsSelected { get; set; }
    [Reactive] public Bitmap? ProfilePicture { get; set; }
    [Reactive] public bool IsProfilePictureLoaded { get; set; }
}
