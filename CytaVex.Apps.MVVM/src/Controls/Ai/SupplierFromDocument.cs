using System.Reactive;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Controls.Ai;

/// <summary>A supplier card as the document match sees it: id, name and tax number (NIF).</summary>
public sealed record SupplierFiche(Guid Id, string Name, string TaxId);

/// <summary>The supplier card created from a document's heading.</summary>
public sealed record CreatedSupplier(Guid Id, string Name);

/// <summary>Creates a supplier card from what a document's heading says (the Suppliers module's form, prefilled).</summary>
public interface ISupplierFromDocumentFactory
{
    /// <summary>The created card, or null when the user gave up.</summary>
    Task<CreatedSupplier> CreateAsync(ExtractedSupplier letterhead);
}

/// <summary>
/// Finds the supplier a read document names among the firm's cards (by tax number first, then by
/// name), says what it found in <see cref="Note"/> / <see cref="Warning"/>, and offers to create
/// the card from the document's heading when none matches.
/// </summary>
public class SupplierFromDocument : ReactiveObject
{
    private readonly ISupplierFromDocumentFactory _factory;
    private ExtractedSupplier _letterhead;

    public SupplierFromDocument(ISupplierFromDocumentFactory factory)
    {
        _factory = factory;
        CreateCommand = ReactiveCommand.CreateFromTask(CreateAsync, this.WhenAnyValue(x => x.CanCreate));
    }

    /// <summary>The editor selects the card created from the document.</summary>
    public event Func<CreatedSupplier, Task> Created;

    [Reactive] public string Note { get; private set; }

    [Reactive] public string Warning { get; private set; }

    [Reactive] public bool CanCreate { get; private set; }

    public ReactiveCommand<Unit, Unit> CreateCommand { get; }

    /// <summary>The id of the card the document names, or null when none matches.</summary>
    public Guid? Match(PurchaseDocumentExtraction document, IReadOnlyList<SupplierFiche> fiches)
    {
        Forget();
        var taxId = Normalize(document.SupplierTaxId ?? document.Supplier?.Tva);
        var name = Normalize(document.SupplierSearchTerm ?? document.Supplier?.CompanyName);
        if (taxId.Length == 0 && name.Length == 0)
            return null;

        var found = taxId.Length > 0 ? fiches.FirstOrDefault(f => Normalize(f.TaxId) == taxId) : null;
        found ??= name.Length > 0 ? fiches.FirstOrDefault(f => Normalize(f.Name) == name) : null;
        if (found is not null)
        {
            Note = string.Format(LanguageLocalizer.Instance["AiDocSupplierFound"], found.Name);
            return found.Id;
        }

        _letterhead = document.Supplier;
        Warning = string.Format(LanguageLocalizer.Instance["AiDocSupplierUnknown"], document.SupplierSearchTerm ?? document.Supplier?.CompanyName);
        CanCreate = _factory is not null && _letterhead is { CanPrefillCreation: true };
        return null;
    }

    public void Forget()
    {
        _letterhead = null;
        Note = null;
        Warning = null;
        CanCreate = false;
    }

    private async Task CreateAsync()
    {
        var created = await _factory.CreateAsync(_letterhead);
        if (created is null)
            return;

        Forget();
        Note = string.Format(LanguageLocalizer.Instance["AiDocSupplierFound"], created.Name);
        if (Created != null)
            await Created(created);
    }

    private static string Normalize(string text) =>
        new string((text ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
}
