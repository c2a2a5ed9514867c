using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;

namespace CytaVex.Crm;

/// <summary>
/// A website form comes in and becomes work, without anyone retyping it. A
/// person we already know gets the enquiry logged against them; a stranger gets
/// a fresh client record first.
///
/// The interesting bit is what happens after, because an enquiry asks for
/// nothing. A lead that sits and waits for a human to decide what to do with it
/// is a lead that goes cold, so it is left holding its own next step: call them
/// back tomorrow. Somebody still does it, but they do it because the list is
/// there, not because they remembered.
/// </summary>
public class LeadIntakeAppService : AppServiceBase, ILeadIntakeAppService
{
    /// <summary>
    /// How much of a phone number is actually kept when two numbers are
    /// compared. Enough, bearing in mind the country can repeat itself, that a
    /// different formatting of the same number still lands on the same person.
    /// </summary>
    private const int SignificantDigits = 9;

    private readonly IClientAppService _clients;
    private readonly IRepository<CytaVex.Clients.Client, Guid> _clientRepository;
    private readonly IPartyInteractionAppService _interactions;

    public LeadIntakeAppService(
        IClientAppService clients,
        IRepository<CytaVex.Clients.Client, Guid> clientRepository,
        IPartyInteractionAppService interactions,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _clients = clients;
        _clientRepository = clientRepository;
        _interactions = interactions;
    }

    public async Task<LeadIntakeResultDto> CaptureAsync(IncomingLeadDto lead)
    {
        // Every later step reads the lead, so a missing one is refused before anything is looked
        // up or written.
        if (lead == null)
            throw new AppException("No lead supplied.");

        // Checked before the name so that a lead with no usable digits fails here. Formatting
        // alone, such as "+()-", counts as no phone.
        var phone = PhoneKey(lead.Phone);
        if (phone.Length == 0)
            throw new AppException("A lead needs a phone number.");

        // Either half of the name may be empty, but not both. A null half joins as empty, so a
        // first name alone still passes.
        var fullName = (lead.FirstName + " " + lead.LastName).Trim();
        if (fullName.Length == 0)
            throw new AppException("A lead needs a name.");

        // Only the first client whose phone key matches is taken. Two clients sharing the last
        // nine digits would have the enquiry logged against whichever comes back first.
        var existing = await FindByPhoneAsync(phone);

        Guid clientId;
        bool created;
        if (existing != null)
        {
            clientId = existing.Id;
            created = false;
        }
        else
        {
            // The client is stored with the phone as typed, not the key. Later matches still work
            // because both sides are reduced by PhoneKey.
            var made = await _clients.CreateAsync(new CreateClientDto
            {
                FirstName = lead.FirstName,
                LastName = lead.LastName,
                Phone = lead.Phone,
                Email = lead.Email,
                BudgetMax = lead.BudgetMax,
                Source = lead.Source,
                // The enquiry's own words become their requirements, so whoever
                // picks the lead up can see what it is actually about.
                Requirements = lead.Message
            });
            clientId = made.Id;
            created = true;
        }

        // And the lead is logged and scheduled in the same breath, so there
        // is nothing left to remember to do.
        await _interactions.LogAsync(new CreatePartyInteractionDto
        {
            Party = PartyRef.Client(clientId),
            Type = InteractionType.SystemLog,
            Direction = InteractionDirection.Inbound,
            Subject = SubjectFor(lead),
            Notes = lead.Message,
            OccurredAt = DateTime.Now,
            FollowUpDate = DateTime.Now.Date.AddDays(1),
            FollowUpNote = SubjectFor(lead),
            FollowUpPriority = FollowUpPriority.Hot
        });

        return new LeadIntakeResultDto
        {
            ClientId = clientId,
            CreatedNewClient = created,
            FullName = fullName
        };
    }

    private async Task<CytaVex.Clients.Client?> FindByPhoneAsync(string phoneKey)
    {
        // This is a contact book, not a warehouse, so the whole thing is
        // pulled up and compared here rather than contorted into a query the
        // database would have to be taught about.
        var all = await _clientRepository.GetAll()
            .Where(c => c.Phone != null && c.Phone != "")
            .Select(c => new { c.Id, c.Phone })
            .ToListAsync();

        var match = all.FirstOrDefault(c => PhoneKey(c.Phone!) == phoneKey);
        if (match == null)
            return null;

        // The full record is loaded in a second query only when a match is found.
        return await _clientRepository.GetAll().FirstOrDefaultAsync(c => c.Id == match.Id);
    }

    private static string SubjectFor(IncomingLeadDto lead)
    {
        var source = lead.Source.ToString();
        // A blank reference gives "Lead – Website". A reference of "A12" gives "Lead – Website
        // (A12)".
        return string.IsNullOrWhiteSpace(lead.Reference)
            ? "Lead – " + source
            : $"Lead – {source} ({lead.Reference})";
    }

    /// <summary>
    /// The last few digits of a phone number, ignoring every bit of formatting.
    /// The country code lives at the front and varies, the number itself is the
    /// part that identifies the person.
    /// </summary>
    private static string PhoneKey(string phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return string.Empty;

        // "+44 (0)20 7946 0123" becomes "4402079460123", and then "079460123".
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        return digits.Length > SignificantDigits
            ? digits[^SignificantDigits..]
            : digits;
    }
}
