/*
 * Reactive view model for one client, built only through the static ToClientModel factory from a
 * GetClientDto, which it keeps in Dto. The private constructor subscribes to name and tag changes
 * before the factory's initializer assigns values, so FullName and FirstThreeTags are already
 * filled when the factory returns. Follow-up flags, follow-up text and status brush keys are plain
 * getters, computed from the current values each time they are read.
 */
using Avalonia.Media.Imaging;
using CytaVex.Apps.Module.Clients.Services;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CytaVex.Apps.Module.Clients.Models;

public class ClientModel : ReactiveObject
{
    /// <summary>
    /// Private, so code outside the class must create instances through ToClientModel.
    /// </summary>
    private ClientModel()
    {
        // FullName
        this.WhenAnyValue(x => x.FirstName, x => x.LastName)
            .Subscribe(_ =>
            {
                // Interpolation renders null as empty, so FirstName "Ana" with a null LastName
                // yields "Ana " with a trailing space.
                FullName = $"{FirstName} {LastName}";
            });

        // FirstThreeTags
        this.WhenAnyValue(x => x.Tags)
            .Subscribe(_ =>
            {
                // Rebuilt only when the Tags property is assigned a new collection, not when items
                // are added to or removed from the existing one; a null Tags gives an empty
                // collection rather than null.
                FirstThreeTags = Tags == null
                    ? new ObservableCollection<TagModel>()
                    : new ObservableCollection<TagModel>(Tags.Take(3));
            });

    }

    [Reactive] public string? FullName { get; set; }
    [Reactive] public string? OwnerName { get; set; } = string.Empty;
    [Reactive] public string FirstName { get; set; }
    [Reactive] public string LastName { get; set; }
    [Reactive] public string? Phone { get; set; }
    [Reactive] public string? Email { get; set; }
    [Reactive] public string? Address { get; set; }
    [Reactive] public DateOnly? BirthDate { get; set; }
    [Reactive] public string? BirthPlace { get; set; }
    [Reactive] public ObservableCollection<Apartment>? Appartments { get; set; }
    [Reactive] public bool IsDeleteFromAnOtherPage { get; set; } = false;
    [Reactive] public ClientStatsDto? ClientStats { get; set; }
    [Reactive] public string? SecondPhone { get; set; }
    [Reactive] public string? Facebook { get; set; }
    [Reactive] public string? Twitter { get; set; }
    [Reactive] public string? Instagram { get; set; }
    [Reactive] public string? City { get; set; }
    [Reactive] public bool IsProfilePictureLoaded { get; set; } = false;
    [Reactive] public Bitmap? ProfilePicture { get; set; }
    [Reactive] public ContactGroupModel Group { get; set; }
    [Reactive] public ProfessionModel Profession { get; set; }
    [Reactive] public ObservableCollection<TagModel>? Tags { get; set; }
    [Reactive] public ObservableCollection<TagModel>? FirstThreeTags { get; set; }
    [Reactive] public GetClientDto? Dto { get; set; }
    [Reactive] public ClientStatus Status { get; set; } = ClientStatus.NotAssigned;
    [Reactive] public ClientSource Source { get; set; } = ClientSource.NotSpecified;
    [Reactive] public DateTime? NextFollowUpDate { get; set; }
    [Reactive] public DateTime? LastInteractionAt { get; set; }
    /// <summary>
    /// Compares calendar dates only, in local time: a follow-up dated today is not overdue but does
    /// count as due in HasFollowUpDue.
    /// </summary>
    public bool IsFollowUpOverdue =>
        NextFollowUpDate.HasValue && NextFollowUpDate.Value.Date < DateTime.Now.Date;
    public bool HasFollowUpDue =>
        NextFollowUpDate.HasValue && NextFollowUpDate.Value.Date <= DateTime.Now.Date;
    /// <summary>
    /// Day and abbreviated month in the localizer's current culture, or an empty string when no
    /// follow-up date is set.
    /// </summary>
    public string FollowUpText =>
        NextFollowUpDate?.ToString("dd MMM", LanguageLocalizer.Instance.Culture)
        ?? string.Empty;

    // Status → background resource key
    public string StatusBgKey => Status switch
    {
        ClientStatus.New => "BlueBackgroundBrush",
        ClientStatus.InProgress => "BlueBackgroundBrush",
        ClientStatus.Followed => "LightYellowBrush",
        ClientStatus.DealClosed => "LightGreenBrush2",
        ClientStatus.NotInterested => "LightRedBrush",
        _ => "GrayBackgroundBrush",
    };

    /// <summary>
    /// Pairs with StatusBgKey by status; NotAssigned and any status not listed fall through to the
    /// gray brush.
    /// </summary>
    public string StatusFgKey => Status switch
    {
        ClientStatus.New => "BlueBrush",
        ClientStatus.InProgress => "SaturatedBlueBrush",
        ClientStatus.Followed => "BrownBrush",
        ClientStatus.DealClosed => "GreenBrush",
        ClientStatus.NotInterested => "RedBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Copies the DTO field by field; Tags is not set here, so FirstThreeTags stays an empty
    /// collection.
    /// </summary>
    public static ClientModel ToClientModel(GetClientDto dto)
    {
        // The initializer runs after the constructor's subscriptions exist, so assigning FirstName
        // and LastName here already computes FullName.
        var model = new ClientModel
        {
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            Phone = dto.Phone,
            Email = dto.Email,
            Address = dto.Address,
            BirthDate = dto.BirthDate,
            BirthPlace = dto.BirthPlace,
            Appartments = new ObservableCollection<Apartment>(dto.Apartments ?? []),
            IsDeleteFromAnOtherPage = dto.IsDeleteFromAnOtherPage,
            ClientStats = dto.ClientStats,
            SecondPhone = dto.SecondPhone,
            Facebook = dto.Facebook,
            Twitter = dto.Twitter,
            Instagram = dto.Instagram,
            City = dto.City,
            Status = dto.Status,
            Source = dto.Source,
            NextFollowUpDate = dto.NextFollowUpDate,
            LastInteractionAt = dto.LastInteractionAt,
            Dto = dto,
        };

        // When the DTO has no Group or Profession, the matching property is left null.
        if (dto.Group != null)
            model.Group = new ContactGroupModel { Name = dto.Group.Name, Dto = dto.Group };

        if (dto.Profession != null)
            model.Profession = new ProfessionModel { Name = dto.Profession.Name, Dto = dto.Profession };

        return model;
    }
    
}
