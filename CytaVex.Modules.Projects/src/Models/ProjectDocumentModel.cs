/*
 * Holds a project document's name, a Bitmap named Category and its upload date, and each of these
 * raises ReactiveUI change notifications when set.
 */
using Avalonia.Media.Imaging;
using ReactiveUI.Fody.Helpers;
using System;

namespace cytaVex.Modules.Projects.Models
{
    public class ProjectDocumentModel : ReactiveUI.ReactiveObject
    {
        [Reactive] public string? Name { get; set; }
        [Reactive] public Bitmap? Category { get; set; }
        [Reactive] public DateTime DateOfUpload { get; set; }
    }
}
