using System.Reactive;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Models;

/// <summary>
/// One pickable row of an advanced-search filter list (project, client, mode, facade, type):
/// SelectCommand flips IsSelected and tells the owner list to recount.
/// </summary>
public class SearchIdBasedModel : AdvancedNameAndStatusSearchViewModel
{
    public SearchIdBasedModel(string name, Guid id, Action selectionChanged) : base(name, selectionChanged)
    {
        Id = id;
    }

    public Guid Id { get; }
}

/// <summary>A filter row known only by its name (bloc and floor names across projects).</summary>
public class SearchNameBasedModel : AdvancedNameAndStatusSearchViewModel
{
    public SearchNameBasedModel(string name, Action selectionChanged) : base(name, selectionChanged)
    {
    }
}

/// <summary>A unit kind (apartment, local, parking) the search may return.</summary>
public class SearchEntityTypeModel : SearchToggleRow
{
    public SearchEntityTypeModel(AdvancedProjectSearchViewModelBase owner, ProjectEntityType entityType)
        : base(owner.EntitySelectionChanged)
    {
        EntityType = entityType;
    }

    public ProjectEntityType EntityType { get; }
}

/// <summary>A unit status the search may return.</summary>
public class SearchStatusModel : AdvancedGeolocalizationSearch
{
    public SearchStatusModel(AdvancedProjectSearchViewModelBase owner, Status status) : base(status, owner.StatusSelectionChanged)
    {
    }
}
