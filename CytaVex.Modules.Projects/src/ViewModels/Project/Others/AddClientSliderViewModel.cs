/*
 * Collects a client's first name, last name and phone number, all marked required, and saves them
 * through the detail view model passed to the constructor. Save stops if any field is empty or if
 * the owner's AddClient reports failure. Only a successful add closes the add-client view;
 * CloseCommand closes it without saving.
 */
using cytaVex.apps.MVVM.Services.Application;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI.Validation.Extensions;
using System.ComponentModel.DataAnnotations;
using ReactiveUI.Fody.Helpers;
using cytaVex.Projects;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using ReactiveUI.Validation.Helpers;

namespace cytaVex.Modules.Projects.ViewModels.Project.Others;

public class AddClientSliderViewModel : ReactiveValidationObject
{
    private readonly IEntityDetailViewModel _vm;
    public AddClientSliderViewModel(IEntityDetailViewModel vm)
    {
        _vm = vm;
    }

    [Required]
    [Reactive]
    public string FirstName { get; set; }

    [Required]
    [Reactive]
    public string LastName { get; set; }

    [Required]
    [Reactive]
    public string PhoneNumber { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get =>  ReactiveCommand.CreateFromTask(async () => await Save()); }

    private async Task Save()
    {
        if(string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName) || string.IsNullOrEmpty(PhoneNumber))
        {
            return;
        }

        // A false result from AddClient leaves the view open with the entered values still in
        // place.
        if (!await _vm.AddClient(FirstName, LastName,PhoneNumber))
        {
            return;
        }
        _vm?.CloseAddClientView();
    }

    public void CloseCommand()
    {
        _vm?.CloseAddClientView();
    }
}
