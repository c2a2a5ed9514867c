/*
 * Turns a supplier invoice attached to an AI conversation into a proposed purchase invoice.
 * ExecuteAsync reads the attachment through the files and document-understanding services and
 * stops early if the file is missing or is not an invoice. It returns a pending action carrying
 * the fields that were actually read. Only when that action is confirmed does Editor open the
 * purchase-invoice form, pre-filled from the attachment.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting;

/// <summary>
/// Extrait une facture fournisseur jointe en brouillon de facture d'achat. Proposition
/// seulement : l'écran de la facture d'achat s'ouvre pré-rempli, rien n'est enregistré
/// sans confirmation.
/// </summary>
public sealed class InvoiceAttachmentAiTool(Func<IFilesService> files, Func<IDocumentUnderstanding> reader) : IAiAttachmentTool
{
    /// <summary>
    /// Public so the same value can be referenced elsewhere; it is exposed here as Rank.
    /// </summary>
    public const int Order = 20;

    public string Name => "extraire_facture_jointe";

    public string Description => "PROPOSE l'extraction d'une facture fournisseur jointe à la conversation et la préparation d'un brouillon de facture d'achat — rien n'est créé sans confirmation.";

    public string RunningLabel => "Je lis la facture jointe";

    /// <summary>
    /// No permission is required to run this tool.
    /// </summary>
    public string? RequiredPermission => null;

    public int Rank => Order;

    /// <summary>
    /// Only the media type decides; the file name and the question are ignored.
    /// </summary>
    public bool Accepts(string fileName, string mediaType, string question) => AiAttachments.IsReadable(mediaType);

    public async Task<AiToolResult> ExecuteAsync(IReadOnlyDictionary<string, string?> arguments, CancellationToken cancellationToken = default)
    {
        // The loader returns null when GetFile finds no file; OpenAsync is given that loader, the
        // reader and the cancellation token.
        var attached = await AiAttachments.OpenAsync(arguments, async id => (await files().GetFile(id))?.Content, reader(), cancellationToken);
        if (attached is null)
            return AiToolResult.Denied("pièce jointe introuvable");

        // Any other document kind yields an empty result rather than a denial.
        if (attached.Reading.Kind != PurchaseDocumentKind.Invoice)
            return AiToolResult.Nothing;

        // The null-forgiving operator relies on Purchase being set whenever Kind is Invoice.
        var read = attached.Reading.Purchase!;
        var name = attached.Name;
        // With number "F-12" and supplier term "bureau", this gives "Enregistrer la facture
        // d'achat n° F-12 de bureau"; a missing part is simply left out.
        var command = "Enregistrer la facture d'achat"
                      + (read.DocumentNumber is null ? string.Empty : " n° " + read.DocumentNumber)
                      + (read.SupplierSearchTerm is null ? string.Empty : " de " + read.SupplierSearchTerm);

        // The attachment name is always listed first, whatever was read.
        var transmitted = new List<AiActionField> { new("Pièce jointe", name) };
        // A field is listed only when it has a value and the reader reports it as read under the
        // given key, so inferred or empty values are not shown as transmitted.
        void Add(string label, string field, string? value)
        {
            if (value is not null && read.WasRead(field))
                transmitted.Add(new(label, value));
        };
        Add("Fournisseur", "fournisseur", read.SupplierSearchTerm);
        Add("N° de pièce", "numero", read.DocumentNumber);
        // Dates are formatted day/month/year, for example 2024-03-05 becomes "05/03/2024".
        Add("Date", "date", read.DocumentDate?.ToString("dd/MM/yyyy"));
        Add("Échéance", "echeance", read.DueDate?.ToString("dd/MM/yyyy"));
        Add("Total TTC", "total_ttc", read.TotalInclTax is { } total ? AiToolFormat.Amount(total) : null);

        // Nothing is done yet and the work goes into a pending action; the editor opens only when the
        // user confirms it.
        return new AiToolResult([command + " — en attente de votre confirmation."], Truncated: false,
            Scope: "proposition de facture d'achat lue sur la pièce jointe, rien n'est créé sans confirmation")
        {
            Action = new AiPendingAction(
                command,
                AiActionTarget.Opens("Achats › Factures d'achat", "Ouvrir la facture"),
                () => Editor(name, attached.Content, attached.MediaType))
            {
                Transmitted = transmitted
            }
        };
    }

    /// <summary>
    /// Builds a new purchase-invoice editor with no existing invoice, supplier or order, and hands
    /// it the attachment bytes. The message is returned once the sliding panel call completes,
    /// whatever that call returns.
    /// </summary>
    private static async Task<string> Editor(string name, byte[] content, string mediaType)
    {
        var editor = (AddEditInvoiceViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditInvoiceViewModel), new object[]
        {
            new InvoiceEditorContext(
                Invoice: null, Purchase: true, SupplierId: null, PurchaseOrderId: null,
                Document: new SupplierDocumentHandover(name, content, mediaType))
        });
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditInvoiceViewModel>(editor);
        return "Facture « " + name + " » lue : le formulaire pré-rempli vous attend, rien n'est enregistré.";
    }
}
