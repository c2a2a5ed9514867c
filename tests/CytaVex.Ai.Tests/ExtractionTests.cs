/*
 * Drives DocumentUnderstandingService through an AiClient whose provider returns canned model
 * text, then checks how the reader turns that text into a purchase document. Fields are
 * normalised, each doubtful value is dropped with its own warning key, unusable answers are
 * rejected, and empty or oversized files are refused before the provider is called. Each read
 * carries the id of the usage entry its call produced, so tests compare it with the in-memory log.
 */
namespace CytaVex.Ai.Tests;

/// <summary>Reading a supplier document: what the model says is checked before the editor sees it.</summary>
public class ExtractionTests
{
    /// <summary>
    /// Fixed file bytes: the canned provider answers the same whatever it receives, so only their
    /// size matters to the reader's own checks.
    /// </summary>
    static readonly byte[] Pdf = [0x25, 0x50, 0x44, 0x46];

    /// <summary>
    /// Builds a fresh provider and log on each call, so call counts and log entries start at zero
    /// for every test.
    /// </summary>
    static (IPurchaseDocumentExtractor Reader, Provider Provider, UsageLog Usage) Reader(string answer)
    {
        var provider = new Provider(answer);
        var usage = new UsageLog();
        return (new DocumentUnderstandingService(new AiClient(provider, new AiGate(new TestEnvironment()), usage: usage)), provider, usage);
    }

    [Fact]
    public async Task A_clean_invoice_is_read_field_by_field_without_warnings()
    {
        // The answer is wrapped in a fenced json block and uses a number prefix and a day-first
        // date; the test expects the number back without its prefix and the date parsed as a
        // DateTime.
        var (reader, _, usage) = Reader("""
            ```json
            {"document_type":"facture","supplier":{"name":"Cosider","nif":"000116001234567","rc":"16/00-1234567 B 12","email":"contact@cosider.dz"},
             "document_number":"N° FA-2026-0123","document_date":"03/09/2026","currency":"DA",
             "lines":[{"designation":"Ciment","quantity":2,"unit":"t","unit_price":500,"vat_rate":19}],
             "total_excl_tax":1000,"total_vat":190,"total_incl_tax":1190}
            ```
            """);

        var read = await reader.ReadAsync(Pdf, "application/pdf", "fa.pdf");

        Assert.False(read.IsRejected);
        Assert.Equal(PurchaseDocumentKind.Invoice, read.Kind);
        Assert.Equal(("Cosider", "000116001234567", "FA-2026-0123"), (read.SupplierSearchTerm, read.SupplierTaxId, read.DocumentNumber));
        Assert.Equal(new DateTime(2026, 9, 3), read.DocumentDate);
        Assert.Equal("16/00-1234567 B 12", read.Supplier.CompantRegistrationNumber);
        Assert.Equal(19, Assert.Single(read.Lines).VatRate);
        // The totals agree (2 × 500 = 1000 excl. tax, 19 % of that is 190, 1190 incl. tax), so no
        // mismatch warning is raised.
        Assert.Empty(read.Warnings);
        Assert.Equal(usage.Entries[0].Id, read.JournalEntryId);
    }

    [Fact]
    public async Task Doubtful_values_are_dropped_and_flagged()
    {
        // Each value trips one check: a 14-digit tax id, a registration number shaped like a
        // 15-digit tax id, a two-digit phone, a date that does not exist, a 7 % rate, a foreign
        // currency, and totals that disagree with the single line (3 × 1000 = 3000 against 3500
        // and 4000).
        var (reader, _, _) = Reader("""
            {"document_type":"devis","supplier":{"name":"Sarl X","nif":"12345678901234","rc":"000116001234567","phone":"12"},
             "document_number":"D-7","document_date":"2026-02-30","currency":"EUR",
             "lines":[{"designation":"Sable","quantity":3,"unit_price":1000,"vat_rate":7}],
             "total_excl_tax":3500,"total_vat":0,"total_incl_tax":4000}
            """);

        var read = await reader.ReadAsync(Pdf, "application/pdf");

        Assert.Equal(PurchaseDocumentKind.Quote, read.Kind);
        Assert.Null(read.SupplierTaxId);
        Assert.Null(read.Supplier.CompantRegistrationNumber);
        Assert.Null(read.Supplier.Phone);
        Assert.Null(read.DocumentDate);
        Assert.Null(read.Lines[0].VatRate);
        // The warning keys come in a fixed order, with field checks first and the totals and lines
        // checks last, so this assertion pins the order as well as the set.
        Assert.Equal(
            ["AiDocVatRateDropped", "AiDocTaxIdDropped", "AiDocRcDropped", "AiDocSupplierContactDropped", "AiDocForeignCurrency",
             "AiDocMissingDate", "AiDocTotalsMismatch", "AiDocLinesMismatch"],
            read.Warnings);
    }

    /// <summary>
    /// Three kinds of unusable answer: text that is not JSON, JSON with nothing usable in it, and a
    /// provider reporting itself unavailable (the double does this for a null answer).
    /// </summary>
    [Theory]
    [InlineData("pas du JSON", PurchaseDocumentKeys.Unreadable)]
    [InlineData("""{"document_type":"autre"}""", PurchaseDocumentKeys.Empty)]
    [InlineData(null, PurchaseDocumentKeys.Unavailable)]
    public async Task An_answer_that_gives_nothing_usable_is_a_rejection_tied_to_its_call(string answer, string key)
    {
        var (reader, _, usage) = Reader(answer);

        var read = await reader.ReadAsync(Pdf, "application/pdf");

        Assert.True(read.IsRejected);
        Assert.Equal(key, read.RejectionKey);
        Assert.Equal(usage.Entries[0].Id, read.JournalEntryId);
    }

    [Fact]
    public async Task Empty_or_oversized_files_are_refused_before_any_call()
    {
        var (reader, provider, _) = Reader("{}");

        // Both limits are tested: a zero-length array, and an array one byte longer than MaxBytes.
        var empty = await reader.ReadAsync([], "image/png");
        var large = await reader.ReadAsync(new byte[DocumentUnderstandingService.MaxBytes + 1], "image/png");

        Assert.Equal((PurchaseDocumentKeys.Empty, PurchaseDocumentKeys.TooLarge), (empty.RejectionKey, large.RejectionKey));
        Assert.Equal(0, provider.Calls);
    }

    [Fact]
    public async Task A_nature_is_kept_only_when_the_model_is_confident_and_it_is_one_of_the_list()
    {
        // Casts the reader to IDocumentUnderstanding, whose result carries Nature; a fresh reader
        // is built for each answer.
        static async Task<string> Nature(string json)
            => (await ((IDocumentUnderstanding)Reader(json).Reader).ReadAsync(Pdf, "application/pdf")).Nature;

        // Nature is kept only with "haute" confidence and a name from the accepted list; low
        // confidence or an unknown name gives null.
        Assert.Equal("Contract", await Nature("""{"nature":"Contract","confiance":"haute","document_type":"autre","parties":["A"]}"""));
        Assert.Null(await Nature("""{"nature":"Contract","confiance":"basse","document_type":"autre","parties":["A"]}"""));
        Assert.Null(await Nature("""{"nature":"Poème","confiance":"haute","document_type":"autre","parties":["A"]}"""));
    }
}
