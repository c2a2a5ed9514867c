/*
 * Wraps one PartyInteractionDto as a timeline row, turning its fields into localized text, icon
 * names and brush resource keys for the view to resolve. Almost every member reads Dto afresh on
 * each access. IsFollowUpCompleted is the exception: it is copied once at construction into a
 * reactive property, which is also the only member here that raises change notifications. An entry
 * that carries both a previous and a new status counts as a status change, and that check takes
 * priority in Subject, IconKey and AccentBrushKey. Enum member names double as localization keys
 * for the LanguageLocalizer singleton.
 */
using System;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.Models;

public class PartyInteractionModel : ReactiveUI.ReactiveObject
{
    /// <summary>
    /// The follow-up flag is copied so the row can be toggled in the view. Later changes to
    /// IsFollowUpCompleted are not written back into Dto.
    /// </summary>
    public PartyInteractionModel(PartyInteractionDto dto)
    {
        Dto = dto;
        IsFollowUpCompleted = dto.IsFollowUpCompleted;
    }

    public PartyInteractionDto Dto { get; }

    public Guid Id => Dto.Id;
    public InteractionType Type => Dto.Type;

    /// <summary>
    /// A status change carries both endpoints. Such an entry is rendered differently — it is
    /// a fact about the record rather than about what somebody did or said.
    /// </summary>
    public bool IsStatusChange => Dto.NewStatus.HasValue && Dto.PreviousStatus.HasValue;

    /// <summary>
    /// Cases are checked in order: status change, then blank subject, then stored subject. A Call
    /// with an empty subject shows localizer["Call"]. A system-generated subject is treated as a
    /// localization key, such as "PaymentRecorded", while a user-typed subject is shown verbatim.
    /// </summary>
    public string Subject
    {
        get
        {
            var localizer = LanguageLocalizer.Instance;
            if (IsStatusChange)
                return StatusName(Dto.PreviousStatus!.Value) + " → " + StatusName(Dto.NewStatus!.Value);

            if (string.IsNullOrWhiteSpace(Dto.Subject))
                return localizer[Dto.Type.ToString()];

            return Dto.IsSystemGenerated ? localizer[Dto.Subject] : Dto.Subject;
        }
    }

    /// <summary>
    /// The status int is read as SupplierStatus for suppliers and as ClientStatus for every other
    /// party type, and the enum member name becomes the key. A value with no matching member turns
    /// into its digits, which are then looked up as a key.
    /// </summary>
    private string StatusName(int value)
    {
        string key = Dto.PartyType == PartyType.Supplier
            ? ((SupplierStatus)value).ToString()
            : ((ClientStatus)value).ToString();

        return LanguageLocalizer.Instance[key];
    }

    public string? Notes => Dto.Notes;
    public bool HasNotes => !string.IsNullOrWhiteSpace(Dto.Notes);
    public DateTime OccurredAt => Dto.OccurredAt;

    /// <summary>The linked property's name, or empty.</summary>
    public string PropertyName => Dto.PropertyName ?? string.Empty;
    public bool HasProperty => !string.IsNullOrWhiteSpace(Dto.PropertyName);

    /// <summary>
    /// The key is built as "Feedback" plus the enum name, so Interested becomes
    /// "FeedbackInterested".
    /// </summary>
    public string FeedbackLabel => Dto.ViewingFeedback == ViewingFeedback.None
        ? string.Empty
        : LanguageLocalizer.Instance["Feedback" + Dto.ViewingFeedback];

    public bool HasFeedback => Dto.ViewingFeedback != ViewingFeedback.None;

    /// <summary>
    /// Sentiment reads at a glance: interest is green, anything else is gold.
    /// </summary>
    public string FeedbackBrushKey => Dto.ViewingFeedback == ViewingFeedback.Interested
        ? "GreenBrush"
        : "GoldBrush";

    /// <summary>
    /// The background and foreground keys both derive from the same base brush, so the chip's two
    /// colours stay paired.
    /// </summary>
    public string FeedbackBgKey => ChipPalette.Soft(FeedbackBrushKey);

    public string FeedbackFgKey => ChipPalette.Strong(FeedbackBrushKey);

    /// <summary>
    /// This is a plain property without change notification, so a value set after the view has
    /// bound is not pushed to it.
    /// </summary>
    public bool IsLastOfDay { get; set; }

    /// <summary>The colleague who logged the entry.</summary>
    public string? PerformedByName => Dto.PerformedByName;
    public bool HasPerformer => !string.IsNullOrWhiteSpace(Dto.PerformedByName);

    public bool IsSystemGenerated => Dto.IsSystemGenerated;

    /// <summary>System rows are immutable history.</summary>
    public bool CanEdit => !Dto.IsSystemGenerated;

    /// <summary>Empty until the row is edited.</summary>
    public string EditedText => Dto.LastModificationTime is { } at
        ? string.Format(LanguageLocalizer.Instance["InteractionEditedFormat"], at.ToString("dd/MM/yyyy HH:mm"))
        : string.Empty;

    public bool HasFollowUp => Dto.FollowUpDate.HasValue;
    public DateTime? FollowUpDate => Dto.FollowUpDate;
    public string? FollowUpNote => Dto.FollowUpNote;

    [Reactive]
    public bool IsFollowUpCompleted { get; set; }

    /// <summary>
    /// Only calendar dates are compared, in local time. A follow-up due today is not overdue; one
    /// due yesterday and still open is. Marking it completed through IsFollowUpCompleted clears the
    /// flag.
    /// </summary>
    public bool IsFollowUpOverdue => Dto.FollowUpDate.HasValue
        && !IsFollowUpCompleted
        && Dto.FollowUpDate.Value.Date < DateTime.Now.Date;

    public bool HasDuration => Dto.DurationMinutes > 0;
    /// <summary>
    /// The text is produced even for zero or negative minutes, so HasDuration is what gates its
    /// display. The "min" suffix is not localized.
    /// </summary>
    public string DurationText => $"{Dto.DurationMinutes} min";

    public bool HasOutcome => Dto.Outcome != InteractionOutcome.None;
    /// <summary>
    /// None is localized like any other outcome, so HasOutcome must gate display.
    /// </summary>
    public string OutcomeText => LanguageLocalizer.Instance[Dto.Outcome.ToString()];

    /// <summary>
    /// A status change always shows the graph icon. Types without their own arm, such as Note,
    /// share MessageIcon with Sms.
    /// </summary>
    public string IconKey
    {
        get
        {
            if (IsStatusChange)
                return "GraphUpIcon";

            return Dto.Type switch
            {
                InteractionType.Call => "CallIcon",
                InteractionType.Email => "EmailIcon",
                InteractionType.Viewing => "UserGroupFillIcon",
                InteractionType.Visit => "BuildingIcon",
                InteractionType.WhatsApp => "WhatsappIcon",
                InteractionType.Sms => "MessageIcon",
                InteractionType.Document => "DocumentFileIcon",
                _ => "MessageIcon",
            };
        }
    }

    /// <summary>
    /// The accent resolved by the view from this app's brush dictionary, so the colour follows
    /// the active theme instead of being baked into the model.
    /// </summary>
    public string AccentBrushKey
    {
        // A status change is coloured by its new status. Otherwise the outcome decides: a Call
        // with NoAnswer is RedBrush, and with no mapped outcome a Note is GrayBrush and any other
        // type is BlueBrush.
        get
        {
            if (IsStatusChange)
                return StatusBrushKey(Dto.NewStatus!.Value);

            return Dto.Outcome switch
            {
                InteractionOutcome.Closed or InteractionOutcome.Signed => "GreenBrush",
                InteractionOutcome.Lost or InteractionOutcome.NoAnswer => "RedBrush",
                InteractionOutcome.ContactMade or InteractionOutcome.Interested => "GoldBrush",
                _ => Dto.Type == InteractionType.Note ? "GrayBrush" : "BlueBrush",
            };
        }
    }

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>
    /// Any status without its own arm, including values outside the enum, falls back to
    /// SaturatedBlueBrush.
    /// </summary>
    private string StatusBrushKey(int value) =>
        Dto.PartyType == PartyType.Supplier
            ? (SupplierStatus)value switch
            {
                SupplierStatus.Partnered => "GreenBrush",
                SupplierStatus.Approved => "GreenBrush",
                SupplierStatus.Blacklisted => "RedBrush",
                SupplierStatus.Dormant => "GoldBrush",
                _ => "SaturatedBlueBrush",
            }
            : (ClientStatus)value switch
            {
                ClientStatus.Converted => "GreenBrush",
                ClientStatus.NotInterested => "RedBrush",
                ClientStatus.Cold => "GoldBrush",
                _ => "SaturatedBlueBrush",
            };

    public string WhenText
    {
        get
        {
            var localizer = LanguageLocalizer.Instance;
            // Each threshold truncates toward zero. Ninety minutes elapsed fails the
            // under-60-minutes check and gives (int)1.5 = "1" with the HoursAgo text. An
            // OccurredAt in the future makes elapsed negative, which reads as "JustNow".
            var elapsed = DateTime.Now - Dto.OccurredAt;

            if (elapsed.TotalMinutes < 1)
                return localizer["JustNow"];
            if (elapsed.TotalMinutes < 60)
                return $"{(int)elapsed.TotalMinutes} {localizer["MinutesAgo"]}";
            if (elapsed.TotalHours < 24)
                return $"{(int)elapsed.TotalHours} {localizer["HoursAgo"]}";
            if (elapsed.TotalDays < 30)
                return $"{(int)elapsed.TotalDays} {localizer["DaysAgo"]}";

            // From 30 days onward the absolute date is shown, with month names in the localizer's
            // culture.
            return Dto.OccurredAt.ToString("dd MMM yyyy", localizer.Culture);
        }
    }

    /// <summary>
    /// Day and month names follow the localizer's culture rather than the thread culture.
    /// </summary>
    public string ExactWhenText => Dto.OccurredAt.ToString("dddd dd MMMM yyyy • HH:mm",
        LanguageLocalizer.Instance.Culture);
}
