namespace CytaVex.Modules.Chantier.ViewModels;

using System;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;

/// <summary>
/// Ouverture de la saisie d'une tâche : carrière, phase et tâche éditée éventuelles.
/// </summary>
public sealed record ConstructionTaskEditorContext(
    CarrierRef? Carrier,
    Guid? PhaseId,
    ConstructionTaskDto? Edit = null);

/// <summary>Choix du select Phase.</summary>
public sealed record ConstructionPhaseOption(Guid Id, string Label);

/// <summary>
/// Choix du select Priorité.
/// </summary>
public sealed record ConstructionPriorityOption(ConstructionTaskPriority Value, string Label);

/// <summary>
/// Bloquante proposée dans le formulaire d'une tâche, cochable.
/// </summary>
public sealed class BlockerChoice : ReactiveObject
{
    public BlockerChoice(ConstructionBlockerDto dto, bool chosen) => (this.Dto, this.IsChosen) = (dto, chosen);

    public ConstructionBlockerDto Dto { get; }

    public Guid Id => this.Dto.Id;

    /// <summary>Phase + titre, ou le titre seul sans phase.</summary>
    public string Label => this.Dto.PhaseName.Length > 0 ? $"{this.Dto.PhaseName} — {this.Dto.Title}" : this.Dto.Title;

    /// <summary>
    /// The key is the prefix plus the status as text, so every status value needs a matching entry.
    /// </summary>
    public string StateText => LanguageLocalizer.Instance["ConstructionTaskStatus_" + this.Dto.Status];

    public bool IsDone => this.Dto.IsDone;

    /// <summary>
    /// Only the check state changes. Everything else is read from the Dto, which is fixed.
    /// </summary>
    [ReactiveUI.Fody.Helpers.ReactiveAttribute]
    public bool IsChosen { get; set; }
}
