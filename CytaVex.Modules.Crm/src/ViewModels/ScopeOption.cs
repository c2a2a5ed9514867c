/*
 * Holds one immutable choice of where matching looks. The constructor is private, so it is built
 * only through the three factories: Any sets neither a project nor the listings flag, ForProject
 * carries the project id with the given name as its label, and OwnListings sets IsListings.
 */
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>Where the matching looks: any property, one project's premises, or the agency's own listings.</summary>
public sealed class ScopeOption
{
    private ScopeOption(string label, Guid? projectId, bool isListings)
    {
        Label = label;
        ProjectId = projectId;
        IsListings = isListings;
    }

    public string Label { get; }
    public Guid? ProjectId { get; }
    public bool IsListings { get; }

    public static ScopeOption Any() => new(LanguageLocalizer.Instance["AnyProject"], null, false);
    public static ScopeOption ForProject(Guid projectId, string name) => new(name, projectId, false);
    public static ScopeOption OwnListings() => new(LanguageLocalizer.Instance["OwnListings"], null, true);
}
