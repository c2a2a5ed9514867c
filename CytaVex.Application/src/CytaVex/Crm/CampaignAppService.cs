/*
 * Manages email campaigns for the current company. A campaign can be edited or deleted only while
 * it is a Draft, and its segment filter is stored as JSON. On the first SendAsync the audience is
 * frozen into recipient rows, then Pending rows are delivered one at a time through the transport,
 * with a save after each one. An exception for one recipient marks only that row Failed.
 * Cancellation leaves the campaign PartiallyFailed, and a later SendAsync resumes with the
 * remaining Pending rows. RecountAsync rebuilds the campaign counters from the rows after each
 * pass.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using CytaVex.Company;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;

namespace CytaVex.Crm;

/// <summary>
/// Campagnes email segment&eacute;es — composer, figer l'audience,
/// envoyer, tracer chaque membre. L'envoi passe par <see cref="IEmailTransport"/>
/// (SMTP) : un membre dont la livraison &eacute;choue est marqu&eacute;
/// <c>Failed</c> sans interrompre les autres.
/// </summary>
public class CampaignAppService : AppServiceBase, ICampaignAppService
{
    private readonly IRepository<EmailCampaign, Guid> _campaigns;
    private readonly IRepository<EmailCampaignRecipient, Guid> _recipients;
    private readonly IRepository<Company.Company, Guid> _companies;
    /// <summary>
    /// _segments supplies the audience for the snapshot, and _interactions receives one outbound
    /// email interaction for each successful delivery.
    /// </summary>
    private readonly ICrmSegmentationAppService _segments;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IEmailTransport _transport;
    private readonly IUnitOfWork _unitOfWork;

    public CampaignAppService(
        IRepository<EmailCampaign, Guid> campaigns,
        IRepository<EmailCampaignRecipient, Guid> recipients,
        IRepository<Company.Company, Guid> companies,
        ICrmSegmentationAppService segments,
        IPartyInteractionAppService interactions,
        IEmailTransport transport,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _campaigns = campaigns;
        _recipients = recipients;
        _companies = companies;
        _segments = segments;
        _interactions = interactions;
        _transport = transport;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<List<EmailCampaignDto>> GetAllAsync() =>
        (await _campaigns.GetAll().OrderByDescending(c => c.CreationTime).ToListAsync())
            .Select(Map)
            .ToList();

    /// <inheritdoc />
    public async Task<EmailCampaignDto?> GetAsync(Guid id)
    {
        // Unlike the mutating methods, an unknown id returns null here instead of throwing
        // CampaignNotFound.
        var campaign = await _campaigns.FirstOrDefaultAsync(c => c.Id == id);
        return campaign is null ? null : Map(campaign);
    }

    /// <remarks>
    /// Une campagne envoy&eacute;e est verrouill&eacute;e (le snapshot fait foi) —
    /// pour en relancer une, on la duplique. Le payload re&ccedil;u fait foi pour le
    /// RowVersion : c&apos;est celui que l&apos;utilisateur a charg&eacute;e.
    /// </remarks>
    public async Task<EmailCampaignDto> SaveAsync(SaveCampaignDto input)
    {
        // Name and subject are checked before any lookup, so a blank name is rejected even when
        // the id does not exist.
        if (string.IsNullOrWhiteSpace(input.Name))
        {
            throw new AppException("CampaignNameRequired");
        }

        if (string.IsNullOrWhiteSpace(input.Subject))
        {
            throw new AppException("CampaignSubjectRequired");
        }

        EmailCampaign campaign;
        if (input.Id is { } id)
        {
            campaign = await _campaigns.FirstOrDefaultAsync(c => c.Id == id)
                       ?? throw new AppException("CampaignNotFound");
            // Runs on the loaded entity with the incoming payload, before the status check and
            // before any field is overwritten.
            ConcurrencyArming.ArmFor(_campaigns, campaign, input);
            // Any status other than Draft rejects the save, so a campaign that is Sending, Sent or
            // PartiallyFailed keeps the content its recipients were built from.
            if (campaign.Status != EmailCampaignStatus.Draft)
            {
                throw new AppException("CampaignAlreadySent");
            }
        }
        else
        {
            // The fields are assigned after InsertAsync, and the single SaveChangesAsync below
            // writes both the new row and its values.
            campaign = new EmailCampaign { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
            await _campaigns.InsertAsync(campaign);
        }

        campaign.Name = input.Name.Trim();
        campaign.Subject = input.Subject.Trim();
        // A null body is stored as an empty string, which Substitute renders as empty output.
        campaign.Body = input.Body ?? string.Empty;
        // A null filter serializes to the JSON text null, which ReadFilter later turns into a
        // default SegmentFilterDto.
        campaign.SegmentFilterJson = JsonSerializer.Serialize(input.Filter);
        campaign.SegmentId = input.SegmentId;
        await _unitOfWork.SaveChangesAsync();
        return Map(campaign);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id)
    {
        var campaign = await _campaigns.FirstOrDefaultAsync(c => c.Id == id)
                       ?? throw new AppException("CampaignNotFound");
        // The same Draft-only rule as SaveAsync applies, so sent campaigns keep their recipient
        // history.
        if (campaign.Status != EmailCampaignStatus.Draft)
        {
            throw new AppException("CampaignAlreadySent");
        }

        await _campaigns.DeleteAsync(campaign);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<List<CampaignRecipientDto>> GetRecipientsAsync(Guid campaignId) =>
        (await _recipients.GetAll()
            .Where(r => r.CampaignId == campaignId)
            .OrderBy(r => r.ClientName)
            .ToListAsync())
        .Select(r => new CampaignRecipientDto
        {
            Id = r.Id,
            ClientId = r.ClientId,
            ClientName = r.ClientName,
            Email = r.Email,
            Status = r.Status,
            SentAt = r.SentAt,
            Error = r.Error,
        })
        .ToList();

    /// <remarks>
    /// Deux passes : figer l'audience (jamais de m&eacute;lange avec les envois
    /// pr&eacute;c&eacute;dents), puis envoyer les membres <c>Pending</c>. Relancer sur une campagne
    /// <c>PartiallyFailed</c> ne reprend que les membres encore <c>Pending</c>, pour ne jamais
    /// doubler un envoi d&eacute;j&agrave; parti.
    /// </remarks>
    public async Task<EmailCampaignDto> SendAsync(
        Guid campaignId,
        IProgress<CampaignProgressDto>? progress = null,
        CancellationToken cancellation = default)
    {
        var campaign = await _campaigns.FirstOrDefaultAsync(c => c.Id == campaignId)
                       ?? throw new AppException("CampaignNotFound");
        // Draft starts a first send and PartiallyFailed resumes an interrupted one. A campaign
        // that is Sending or Sent is rejected.
        if (campaign.Status is not (EmailCampaignStatus.Draft or EmailCampaignStatus.PartiallyFailed))
        {
            throw new AppException("CampaignAlreadySent");
        }

        // The transport is checked before any state changes, so an unconfigured SMTP leaves the
        // status and the recipients untouched.
        if (!await _transport.IsConfiguredAsync())
        {
            throw new AppException("SmtpNotConfigured");
        }

        // Only a Draft gets a snapshot. A PartiallyFailed campaign already has its rows, and
        // inserting them again would create a second set.
        if (campaign.Status == EmailCampaignStatus.Draft)
        {
            await SnapshotRecipientsAsync(campaign);
        }

        // While delivery runs, the stored status is Sending, which SendAsync, SaveAsync and
        // DeleteAsync all reject.
        campaign.Status = EmailCampaignStatus.Sending;
        await _unitOfWork.SaveChangesAsync();

        // The result is false only on cancellation. For example, if 10 rows are Pending and 2 of
        // them throw, the result is still true: the campaign becomes Sent with FailedCount 2.
        var completed = await DeliverAsync(campaign, CampaignRecipientStatus.Pending, progress, cancellation);
        if (completed)
        {
            campaign.Status = EmailCampaignStatus.Sent;
            campaign.SentAt = DateTime.Now;
            campaign.SentByUserId = CurrentUser.UserId;
        }
        else
        {
            // The rows already processed were saved one by one, so the next SendAsync picks up
            // only the rows still Pending.
            campaign.Status = EmailCampaignStatus.PartiallyFailed;
        }

        // This status assignment is persisted by the SaveChangesAsync inside RecountAsync. No
        // other save follows it.
        await RecountAsync(campaign);
        return Map(campaign);
    }

    /// <inheritdoc />
    public async Task<EmailCampaignDto> DuplicateAsync(Guid campaignId)
    {
        // The source is only read. The copy gets a fresh id, the current company and a " (copie)"
        // suffix. Status, SentAt, counters and recipient rows are not copied, so they keep the
        // entity defaults.
        var source = await _campaigns.GetAll().AsNoTracking()
                         .FirstOrDefaultAsync(c => c.Id == campaignId)
                     ?? throw new AppException("CampaignNotFound");
        var copy = new EmailCampaign
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            Name = source.Name + " (copie)",
            Subject = source.Subject,
            Body = source.Body,
            SegmentFilterJson = source.SegmentFilterJson,
            SegmentId = source.SegmentId,
        };
        await _campaigns.InsertAsync(copy);
        await _unitOfWork.SaveChangesAsync();
        return Map(copy);
    }

    /// <inheritdoc />
    public async Task<EmailCampaignDto> RetryFailedAsync(Guid campaignId)
    {
        var campaign = await _campaigns.FirstOrDefaultAsync(c => c.Id == campaignId)
                       ?? throw new AppException("CampaignNotFound");
        // Only Sent campaigns can be retried. An interrupted campaign goes back through SendAsync
        // instead.
        if (campaign.Status != EmailCampaignStatus.Sent)
        {
            throw new AppException("CampaignNotSentYet");
        }

        if (!await _transport.IsConfiguredAsync())
        {
            throw new AppException("SmtpNotConfigured");
        }

        // Retry runs without progress reporting or cancellation, and ignores the result. The
        // status stays Sent even if some rows fail again, and only the counters change.
        await DeliverAsync(campaign, CampaignRecipientStatus.Failed, null, CancellationToken.None);
        await RecountAsync(campaign);
        return Map(campaign);
    }

    /// <summary>
    /// Fige l'audience : <c>QueryAsync</c> fait foi (cap 5 000 — la cible est un
    /// parc d&apos;agence, pas une base grand public). Un email d&eacute;j&agrave; servi une
    /// fois = <c>Skipped</c> ; sans email = <c>MissingEmail</c>.
    /// </summary>
    private async Task SnapshotRecipientsAsync(EmailCampaign campaign)
    {
        var filter = ReadFilter(campaign);
        // The audience is capped at 5000 members by the query itself. Members beyond that get no
        // row.
        var audience = await _segments.QueryAsync(filter, 5000);
        var served = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var member in audience)
        {
            var email = member.Email?.Trim() ?? string.Empty;
            // A blank address becomes MissingEmail without entering the set, so several members
            // without email never mark each other as Skipped.
            var status = email.Length == 0
                ? CampaignRecipientStatus.MissingEmail
                : served.Add(email)
                    ? CampaignRecipientStatus.Pending
                    : CampaignRecipientStatus.Skipped;
            // Every member gets a row, including Skipped and MissingEmail ones, so RecipientCount
            // later equals the audience size.
            await _recipients.InsertAsync(new EmailCampaignRecipient
            {
                Id = Guid.NewGuid(),
                CompanyId = campaign.CompanyId,
                CampaignId = campaign.Id,
                ClientId = member.ClientId,
                ClientName = member.FullName,
                Email = email,
                Status = status,
            });
        }

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Envoie les membres dont le statut est <paramref name="from"/>. Retourne
    /// <c>false</c> si l&apos;annulation coop&eacute;rative a coup&eacute; l&apos;envoi — la
    /// campagne repasse alors en <c>PartiallyFailed</c>, sans &eacute;checs invent&eacute;s.
    /// </summary>
    private async Task<bool> DeliverAsync(
        EmailCampaign campaign,
        CampaignRecipientStatus from,
        IProgress<CampaignProgressDto>? progress,
        CancellationToken cancellation)
    {
        // Only rows in the requested status are loaded: Pending for SendAsync, Failed for
        // RetryFailedAsync.
        var pending = await _recipients.GetAll()
            .Where(r => r.CampaignId == campaign.Id && r.Status == from)
            .ToListAsync();
        // With nothing to send the pass counts as complete. An audience made only of missing or
        // duplicate emails therefore ends up Sent with SentCount 0.
        if (pending.Count == 0)
        {
            return true;
        }

        var tokens = await CompanyTokensAsync();
        // total counts only the rows that can be sent. For example, with 100 sendable rows of
        // which 7 are Failed, a retry first reports 93/100.
        var total = await _recipients.GetAll().CountAsync(r =>
            r.CampaignId == campaign.Id
            && r.Status != CampaignRecipientStatus.MissingEmail
            && r.Status != CampaignRecipientStatus.Skipped);
        var done = total - pending.Count;
        progress?.Report(new CampaignProgressDto(done, total));

        foreach (var recipient in pending)
        {
            // Cancellation is checked between recipients, not during a send. Rows already handled
            // stay saved.
            if (cancellation.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                // A fresh copy is made for each recipient, so client values never land in the
                // shared company dictionary.
                var values = new Dictionary<string, string>(tokens, StringComparer.OrdinalIgnoreCase);
                AddClientTokens(values, recipient.ClientName);
                await _transport.SendAsync(new EmailMessage(
                    recipient.Email,
                    recipient.ClientName,
                    Substitute(campaign.Subject, values),
                    Substitute(campaign.Body, values),
                    null));
                // The error is cleared because a retried Failed row may still hold a message from
                // the previous attempt.
                recipient.Status = CampaignRecipientStatus.Sent;
                recipient.SentAt = DateTime.Now;
                recipient.Error = null;
                // The interaction records the raw subject with tokens, not the text rendered for
                // this recipient.
                await _interactions.LogAsync(new CreatePartyInteractionDto
                {
                    Party = PartyRef.Client(recipient.ClientId),
                    Type = InteractionType.Email,
                    Direction = InteractionDirection.Outbound,
                    Outcome = InteractionOutcome.Successful,
                    Subject = campaign.Subject,
                    Notes = campaign.Name,
                    IsSystemGenerated = true,
                });
            }
            catch (Exception ex)
            {
                // Le 553 d&apos;un membre ne doit jamais tuer la campagne — il est
                // r&eacute;-envoyable via la relance des &eacute;checs.
                recipient.Status = CampaignRecipientStatus.Failed;
                recipient.Error = ex.Message;
            }

            // Saving after each recipient keeps finished rows Sent or Failed even if a later step
            // stops the pass.
            await _unitOfWork.SaveChangesAsync();
            progress?.Report(new CampaignProgressDto(++done, total));
        }

        return true;
    }

    /// <summary>
    /// Recompte les compteurs de la campagne depuis ses membres :
    /// envoy&eacute;s, &eacute;checs et ignor&eacute;s (sans email ou doublon).
    /// </summary>
    private async Task RecountAsync(EmailCampaign campaign)
    {
        // The counters come from all rows. For example, 6 Sent, 1 Failed, 2 Skipped and 1
        // MissingEmail give RecipientCount 10, SentCount 6, FailedCount 1 and SkippedCount 3,
        // while Pending rows count only in RecipientCount.
        var recipients = await _recipients.GetAll().Where(r => r.CampaignId == campaign.Id).ToListAsync();
        campaign.RecipientCount = recipients.Count;
        campaign.SentCount = recipients.Count(r => r.Status == CampaignRecipientStatus.Sent);
        campaign.FailedCount = recipients.Count(r => r.Status == CampaignRecipientStatus.Failed);
        campaign.SkippedCount = recipients.Count(r =>
            r.Status == CampaignRecipientStatus.MissingEmail
            || r.Status == CampaignRecipientStatus.Skipped);
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task<Dictionary<string, string>> CompanyTokensAsync()
    {
        // If the company is not found, the name renders as empty. The date is taken once, in local
        // time, at the start of each delivery pass.
        var company = await _companies.FirstOrDefaultAsync(c => c.Id == CurrentCompany.CompanyId);
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CompanyName"] = company?.Name ?? string.Empty,
            ["Date"] = DateTime.Now.ToString("dd/MM/yyyy"),
        };
    }

    private static void AddClientTokens(Dictionary<string, string> values, string fullName)
    {
        // The name is split at the first space into at most two parts. "Jean Dupont Martin" gives
        // first name "Jean" and last name "Dupont Martin", while "Jean" alone gives an empty last
        // name.
        var parts = fullName.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        values["ClientFullName"] = fullName;
        values["ClientFirstName"] = parts.Length > 0 ? parts[0] : string.Empty;
        values["ClientLastName"] = parts.Length > 1 ? parts[1] : string.Empty;
    }

    private static string Substitute(string? text, IReadOnlyDictionary<string, string> values) =>
        string.IsNullOrEmpty(text)
            ? string.Empty
            : TokenRegex.Replace(
                text,
                new MatchEvaluator(match => values.TryGetValue(match.Groups[1].Value, out var value)
                    ? value
                    : match.Value));

    /// <summary>Jeton du rendu — <c>@CompanyName</c>, <c>@ClientFirstName</c>, &hellip;</summary>
    private static readonly Regex TokenRegex = new(@"@(\w+)", RegexOptions.Compiled);

    /// <summary>
    /// Filtre illisible = filtre par d&eacute;faut (pas d&apos;exception).
    /// </summary>
    private static SegmentFilterDto ReadFilter(EmailCampaign campaign)
    {
        // The JSON text null deserializes to null and falls back through ??. Malformed JSON throws
        // JsonException and gets the same default.
        try
        {
            return JsonSerializer.Deserialize<SegmentFilterDto>(campaign.SegmentFilterJson)
                   ?? new SegmentFilterDto();
        }
        catch (JsonException)
        {
            return new SegmentFilterDto();
        }
    }

    /// <summary>
    /// The filter is parsed again on every mapping. The counters are the stored values, last
    /// refreshed by RecountAsync.
    /// </summary>
    private static EmailCampaignDto Map(EmailCampaign campaign) => new()
    {
        Id = campaign.Id,
        RowVersion = campaign.RowVersion,
        Name = campaign.Name,
        Subject = campaign.Subject,
        Body = campaign.Body,
        Filter = ReadFilter(campaign),
        SegmentId = campaign.SegmentId,
        Status = campaign.Status,
        SentAt = campaign.SentAt,
        RecipientCount = campaign.RecipientCount,
        SentCount = campaign.SentCount,
        FailedCount = campaign.FailedCount,
        SkippedCount = campaign.SkippedCount,
    };
}
