/*
 * Handles a supplier order or quote attached to the AI conversation by turning it into a pending
 * proposal rather than a saved record. ExecuteAsync opens the attachment through the files service
 * and the document reader, and stops unless the reading is a purchase order or a quote. It then
 * builds a command line, a list of fields the document yielded and a deferred callback. Editor
 * runs only when that callback is invoked, creating the order editor with the original file and
 * opening it in the sliding panel.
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
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// Reads a supplier's order or quote attached to the conversation and proposes a draft purchase
/// order. A proposal only: the order editor opens prefilled from the document, nothing is saved
/// without confirmation.
/// </summary>
public sealed class PurchaseOrderAttachmentAiTool(Func<IFilesService> files, Func<IDocumentUnderstanding> reader) : IAiAttachmentTool
{
    /// <summary>The tool's rank among attachment tools, after the purchase invoice.</summary>
    public const int Order = 30;

    public string Name => "extraire_bon_commande_joint";

    public string Description => "PROPOSE l'extraction d'un bon de commande ou d'un devis fournisseur joint à la conversation et la préparation d'un brouillon de bon de commande — rien n'est créé sans confirmation.";

    public string RunningLabel => "Je lis le document joint";

    public string? RequiredPermission => "Permissions.Achats.BonCommande.Create";

    public int Rank => Order;

    public bool Accepts(string fileName, string mediaType, string question) => AiAttachments.IsReadable(mediaType);

    public async Task<AiToolResult> ExecuteAsync(IReadOnlyDictionary<string, string?> arguments, CancellationToken cancellationToken = default)
    {
        // The lookup delegate yields null content when GetFile returns no file; a null result from
        // OpenAsync is reported as a denial rather than an error.
        var attached = await AiAttachments.OpenAsync(arguments, async id => (await files().GetFile(id))?.Content, reader(), cancellationToken);
        if (attached is null)
            return AiToolResult.Denied("pièce jointe introuvable");

        // Only an order or a quote becomes a purchase order; an invoice is the invoices' tool.
        if (attached.Reading.Kind is not (PurchaseDocumentKind.PurchaseOrder or PurchaseDocumentKind.Quote))
            return AiToolResult.Nothing;

        // Purchase is dereferenced without a check because the kind test above has already limited
        // the reading to an order or a quote.
        var read = attached.Reading.Purchase!;
        var name = attached.Name;
        // With a supplier term such as "Acme" the command reads "Préparer le bon de commande de
        // Acme"; with no term the suffix is dropped.
        var command = "Préparer le bon de commande"
                      + (read.SupplierSearchTerm is null ? string.Empty : " de " + read.SupplierSearchTerm);

        var transmitted = new List<AiActionField> { new("Pièce jointe", name) };
        // The attachment name is always the first transmitted field, and the others follow in the
        // order of the Add calls below.
        void Add(string label, string field, string? value)
        {
            // A value is listed only if present and also marked as read by the reader, so a filled
            // value the reader did not mark is left out.
            if (value is not null && read.WasRead(field))
                transmitted.Add(new(label, value));
        }
        Add("Fournisseur", "fournisseur", read.SupplierSearchTerm);
        Add("Objet", "objet", read.Subject);
        // The total is formatted only when the reading has one; otherwise null skips the field.
        Add("Total TTC", "total_ttc", read.TotalInclTax is { } total ? AiToolFormat.Amount(total) : null);

        return new AiToolResult([command + " — en attente de votre confirmation."], false,
            "proposition de bon de commande lue sur la pièce jointe, rien n'est créé sans confirmation")
        {
            Action = new AiPendingAction(
                command,
                AiActionTarget.Opens("Achats › Bons de commande", "Ouvrir le bon de commande"),
                () => Editor(name, attached.Content, attached.MediaType))
            {
                Transmitted = transmitted
            }
        };
    }

    /// <summary>Opens a new order editor with the original file handed over.</summary>
    private static async Task<string> Editor(string name, byte[] content, string mediaType)
    {
        // StartFromDocument with the handed-over name, bytes and media type lets the editor
        // prefill itself from the same file.
        var editor = (AddEditPurchaseOrderViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditPurchaseOrderViewModel),
            new PurchaseOrderEditorContext(StartFromDocument: true, Document: new SupplierDocumentHandover(name, content, mediaType)));
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPurchaseOrderViewModel>(editor);
        return "Document « " + name + " » lu : le bon de commande pré-rempli vous attend, rien n'est enregistré.";
    }
}
