using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Carriers;

/// <summary>
/// The public door of the shared module "list of types that can be a carrier". Thin by design:
/// every answer it gives is read from the registry the host wrote by walking the persistence model.
/// </summary>
public interface ICarrierRegistry
{
    /// <summary>
    /// Every kind that is known, whether or not it has any rows. Order defines the fixed parts of
    /// the carrier ordering, so it stays stable between launches.
    /// </summary>
    IReadOnlyList<string> Kinds { get; }

    /// <summary>
    /// The registry answers for kinds it was built with; check here before calling the lookups
    /// below with an unvetted kind.
    /// </summary>
    bool Knows(string kind);

    /// <summary>The CLR name of each kind, used to join the carrier table to its parent table.</summary>
    string EntityTypeOf(string kind);

    /// <summary>The kind of an entity name.</summary>
    string KindFor(string entityType);

    /// <summary>The localization key holding the label of the kind, per culture.</summary>
    string KindLabelKeyOf(string kind);

    /// <summary>
    /// The names of a page of carriers, ordered like the list. Carriers whose row has been deleted are
    /// absent from the result, the caller shows them as missing rather than failing.
    /// </summary>
    Task<IReadOnlyDictionary<CarrierRef, string>> NamesAsync(IReadOnlyList<CarrierRef> carriers);

    /// <summary>The name of one carrier, empty when its row is gone.</summary>
    Task<string> NameAsync(CarrierRef carrier);

    /// <summary>
    /// Carriers a person may point at, over the given kinds, merged and ordered like the list.
    /// </summary>
    Task<IReadOnlyList<CarrierOption>> SearchAsync(IReadOnlyCollection<string> kinds, string term, int take = 20);

    /// <summary>Whether the row the reference points at still exists, tolerating a dangling one.</summary>
    Task<bool> ExistsAsync(CarrierRef carrier);
}
