using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Models;

/// <summary>A record the sidebar shows: its name and the type its icon is chosen by.</summary>
public class SearchTypeDefinitionBase : ReactiveObject
{
    [Reactive] public string Name { get; set; }

    public string EntityType { get; set; }
}
