/*
 * Wraps a client record from GetClientDto in a ReactiveUI object whose properties raise change
 * notifications. Instances come only from ToClientModel, because the constructor is private. The
 * factory copies the DTO fields, keeps the DTO itself in Dto, and builds Group and Profession
 * models when they are present. Subscriptions set up in the constructor keep FullName and
 * FirstThreeTags derived from other properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Abp.AutoMapper;
using Avalonia.Media.Imaging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Media;
using cytaVex.Clients.Dtos;
using cytaVex.Projects;

namespace cytaVex.apps.Module.Clients.Models;

[AutoMapFrom(typeof(GetClientDto))]
public class ClientModel:ReactiveObject
{
    [Reactive] public string FullName { get; set; }

    [Reactive] public string FirstName { get; set; }

    [Reactive] public string LastName { get; set; }

    [Reactive] public string Phone { get; set; }

    [Reactive] public string Email { get; set; }

    [Reactive] public string Address { get; set; }

    [Reactive] public double Payment { get; set; }

    [Reactive] public DateOnly? BirthDate { get; set; }

    [Reactive] public string BirthPlace { get; set; }

    [Reactive] public ObservableCollection<Apartment> Appartments { get; set; }

    [Reactive] public bool IsDeleteFromAnOtherPage { get; set; }

    [Reactive] public ClientStatsDto ClientStats { get; set; }

    [Reactive] public string SecondPhone { get; set; }

    [Reactive] public string Facebook { get; set; }

    [Reactive] public string Twitter { get; set; }

    [Reactive] public string Instagram { get; set; }

    [Reactive] public string City { get; set; }

    /// <summary>
    /// Indicates if the client's profile picture has been loaded.
    /// </summary>
    [Reactive]
    public bool IsProfilePictureLoaded { get; set; }


    /// <summary>
    /// Profile picture of the client.
    /// </summary>
    [Reactive]
    public Bitmap ProfilePicture { get; set; }

    [Reactive] public ContactGroupModel Group { get; set; }

    [Reactive] public ProfessionModel Profession { get; set; }

    [Reactive] public ObservableCollection<TagModel> Tags { get; set; }

    [Reactive] public ObservableCollection<TagModel> FirstThreeTags { get; set; }

    [Reactive] public GetClientDto Dto { get; set; }

    private ClientModel()
    {
        // This fires once at subscription and again on each name change, so "Ana" and "Lopez" give
        // "Ana Lopez". A null part interpolates as empty, so two nulls give a single space.
        this.WhenAnyValue(x => x.FirstName, x => x.LastName)
            .Subscribe(_ =>
            {
                FullName = $"{FirstName} {LastName}";
            });

        // Only reassigning Tags triggers this; adding or removing items in the existing collection
        // leaves FirstThreeTags unchanged. The factory never sets Tags, so the initial null
        // emission leaves FirstThreeTags empty.
        this.WhenAnyValue(x => x.Tags)
            .Subscribe(_ =>
            {
                if (Tags == null)
                {
                    FirstThreeTags = new ObservableCollection<TagModel>();
                }
                else
                {
                    // Copies at most three tags into a new collection: five tags yield three, and
                    // two yield two.
                    FirstThreeTags = new ObservableCollection<TagModel>(Tags.Take(3));
                }
            });
    }

    /// <summary>
    /// Requires a non-null dto with non-null Apartments, because the ObservableCollection
    /// constructor throws ArgumentNullException on a null sequence.
    /// </summary>
    public static ClientModel ToClientModel(GetClientDto dto)
    {
        // The initializer runs after the constructor's subscriptions exist, so these name
        // assignments already compute FullName.
        var clientModel = new ClientModel()
        {
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            Phone = dto.Phone,
            Email = dto.Email,
            Address = dto.Address,
            Payment = dto.Payment,
            BirthDate = dto.BirthDate,
            BirthPlace = dto.BirthPlace,
            Appartments = new ObservableCollection<Apartment>(dto.Apartments),
            IsDeleteFromAnOtherPage = dto.IsDeleteFromAnOtherPage,
            ClientStats = dto.ClientStats,
            SecondPhone = dto.SecondPhone,
            Facebook = dto.Facebook,
            Twitter = dto.Twitter,
            Instagram = dto.Instagram,
            City = dto.City,
            Dto = dto
        };

        // Group and Profession stay null when the DTO lacks them.
        if (dto.Group != null)
        {
            clientModel.Group = new ContactGroupModel()
            {
                Name = dto.Group.Name,
                Dto = dto.Group
            };
        }
        if (dto.Profession != null)
        {
            clientModel.Profession = new ProfessionModel()
            {
                Name = dto.Profession.Name,
                Dto = dto.Profession
            };
        }

       

        return clientModel;
    }
}
