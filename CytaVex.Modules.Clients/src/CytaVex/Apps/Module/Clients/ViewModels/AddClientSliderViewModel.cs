/*
 * Holds the form for adding a client: required name and phone, optional birth date, country and
 * city. Saving skips empty required fields, asks ClientCreationService to create the client, and
 * on success notifies the injected adder view model and then closes the view.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Module.Clients.Services;
using static CytaVex.Geography.Atlas;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;



namespace CytaVex.Apps.Module.Clients.ViewModels;
public class AddClientSliderViewModel : ReactiveValidationObject
{
    private readonly IClientAdderViewModel _vm;

    public AddClientSliderViewModel(
        IClientAdderViewModel vm)
    {
        // Country starts prefilled with the default country's French name.
        Country = DefaultCountry.NameFr;
        _vm = vm;
    }

    [Required]
    [Reactive]
    public string? FirstName { get; set; }

    [Required]
    [Reactive]
    public string? LastName { get; set; }

    [Required]
    [Reactive]
    public string? PhoneNumber { get; set; }

    [Reactive]
    public DateTime? BirthDate { get; set; }

    [Reactive]
    public string? Country { get; set; }

    [Reactive]
    public string? City { get; set; }

    /// <summary>
    /// Expression-bodied, so every read of this property builds a new command instance.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand
        => ReactiveCommand.CreateFromTask(async () => { await Save(); });

    async Task Save()
    {
        if (string.IsNullOrEmpty(FirstName)
         || string.IsNullOrEmpty(LastName)
         || string.IsNullOrEmpty(PhoneNumber))
            return;

        var c = await ClientCreationService.TryCreateAsync(new NewClientRequest(
            FirstName, LastName, PhoneNumber, BirthDate, Country, City));

        // A null result leaves the view open and notifies nobody.
        if (c == null) return;
        // The new client's Id is reported before the view is closed.
        await _vm.OnClientCreatedAsync(c.Id);
        await _vm.CloseAddClientView();
    }

    public void CloseCommand() => _vm?.CloseAddClientView();
}
