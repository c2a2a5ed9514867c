/*
 * For one month, takes the rents from the lease service and, for each fully paid rent with no
 * archived receipt, renders the receipt HTML, stores it in Files under a per-rent key and may
 * e-mail it to the lease's tenant. A Files row with that key marks the receipt as done, so a rent
 * is rendered only when no such row exists. The counters in the result record, for each rent,
 * whether it was unpaid, already archived, archived, e-mailed or missed by e-mail.
 */
using System.Text;
using CytaVex.Crm;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Generates the rent receipts of a month and — optionally — archives each in the Files
/// module (de-duplicated by Files key) and e-mails it to the tenant.
/// Idempotent by design: re-running skips receipts already archived.
/// </summary>
public class MonthReceiptBatchService : AppServiceBase, IMonthReceiptBatchService
{
    private readonly ILeaseAppService _leases;
    private readonly IRentReceiptDocumentService _receipts;
    private readonly IFilesService _files;
    private readonly IRepository<CytaVex.Files.File, Guid> _fileRows;
    private readonly IRepository<Lease, Guid> _leaseRows;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IEmailTransport _email;

    public MonthReceiptBatchService(
        ILeaseAppService leases,
        IRentReceiptDocumentService receipts,
        IFilesService files,
        IRepository<CytaVex.Files.File, Guid> fileRows,
        IRepository<Lease, Guid> leaseRows,
        IRepository<Client, Guid> clients,
        IEmailTransport email,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _leases = leases;
        _receipts = receipts;
        _files = files;
        _fileRows = fileRows;
        _leaseRows = leaseRows;
        _clients = clients;
        _email = email;
    }

    /// <summary>The Files dedup key for a rent's receipt — shared with
    /// <see cref="RentReceiptDocumentService"/> so both services address it identically.</summary>
    public static string FileKeyFor(Guid rentId) => RentReceiptDocumentService.FileKeyFor(rentId);

    public async Task<ReceiptBatchResultDto> GenerateAsync(int year, int month, bool sendEmails)
    {
        var result = new ReceiptBatchResultDto();
        var rents = await _leases.GetMonthRentsAsync(year, month);
        // Checked once per batch; because of the short-circuit, the transport is not queried when
        // sendEmails is false.
        var emailReady = sendEmails && await _email.IsConfiguredAsync();

        foreach (var rent in rents)
        {
            // Both tests must pass: a rent marked Paid with 800 paid against an amount of 850
            // still counts as NotPaid.
            if (rent.Status != RentStatus.Paid || rent.PaidAmount < rent.Amount)
            {
                result.NotPaid++;
                continue;
            }

            var fileKey = FileKeyFor(rent.Id);
            // The key check runs before BuildHtmlAsync, so a re-run neither renders nor archives
            // receipts already stored.
            if (await _fileRows.GetAll().AsNoTracking().AnyAsync(f => f.FileKey == fileKey))
            {
                result.AlreadyArchived++;
                continue;
            }

            var html = await _receipts.BuildHtmlAsync(rent.Id);
            var lease = await _leaseRows.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(l => l.Id == rent.LeaseId);

            var title = $"Quittance {rent.LeaseNumber} {rent.Period:yyyy-MM}";
            await _files.ArchiveGeneratedAsync(
                fileKey, Module.Rentals, rent.LeaseId, "Receipt", title,
                Encoding.UTF8.GetBytes(html), ".html");
            result.Archived++;

            // The receipt stays archived when e-mail is skipped, and a missing lease skips e-mail
            // without adding to EmailMisses.
            if (!emailReady || lease is null) continue;
            var tenant = await _clients.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == lease.TenantId);
            // A tenant that is not found and a blank address both count as an e-mail miss.
            if (string.IsNullOrWhiteSpace(tenant?.Email))
            {
                result.EmailMisses++;
                continue;
            }

            try
            {
                // The HTML is written to a temp file named after the file key because SendAsync
                // takes attachment paths; UTF8Encoding(false) writes no byte-order mark.
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileKey + ".html");
                await System.IO.File.WriteAllTextAsync(path, html, new UTF8Encoding(false));
                await _email.SendAsync(new EmailMessage(
                    To: tenant.Email.Trim(),
                    ToName: rent.TenantName,
                    Subject: $"Quittance de loyer — {rent.Period:MM/yyyy}",
                    Body: $"Bonjour,\n\nVeuillez trouver ci-jointe votre quittance de loyer " +
                          $"pour {rent.Period:MM/yyyy} ({rent.PropertyLabel}).\n\nCordialement.",
                    AttachmentPaths: new[] { path }), source: "quittances");
                result.Emailed++;
            }
            catch (Exception)
            {
                // A failure while writing or sending counts as a miss and the loop moves on, with
                // the archive already recorded.
                result.EmailMisses++;
            }
        }

        return result;
    }
}
