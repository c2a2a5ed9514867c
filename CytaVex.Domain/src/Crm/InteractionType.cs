namespace CytaVex.Crm;

public enum InteractionType
{
    Note = 0,
    Call = 1,
    CallOutbound = Call,
    Appel = Call,
    CallInbound = 2,
    Email = 3,
    EmailSent = Email,
    Meeting = 4,
    MeetingInPerson = Meeting,
    Visit = 5,
    Viewing = 6,
    Document = 7,
    FollowUp = 8,
    Activity = 9,
    SystemLog = 10,
    WhatsApp = 11,
    Whatsapp = WhatsApp,
    Sms = 12,
}
