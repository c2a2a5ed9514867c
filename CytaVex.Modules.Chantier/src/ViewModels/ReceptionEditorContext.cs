using CytaVex.Carriers;
using CytaVex.Chantier;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Edit is null when creating a new reception for Site.
/// </summary>
public sealed record ReceptionEditorContext(CarrierRef Site, ReceptionDto? Edit = null);

/// <summary>
/// Option d'un PV de réception, pour le sélecteur du formulaire.
/// </summary>
public sealed record PvOption(Guid Id, string Name);
