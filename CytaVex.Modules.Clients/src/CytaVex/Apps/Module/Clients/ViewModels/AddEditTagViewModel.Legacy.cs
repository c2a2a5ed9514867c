/*
 * Backs the add/edit tag dialog, which edits a name and a colour for an AddClientViewModel that
 * closes the dialog. Assigning Tag seeds Name and SelectedTagColor from the model. SaveCommand
 * passes both to the tag application service as a name and a colour string. After success, the
 * local TagModel gets the new name and a fresh brush. Duplicate-name and repeated unknown failures
 * surface as validation errors on Name, and closing clears them.
 */
namespace cytaVex.apps.Module.Clients.ViewModels;

using System;
using Avalonia.Media;
using System.Threading.Tasks;
using System.Reactive;
using cytaVex.apps.MVVM.Services.Application;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using cytaVex.Exceptions;
using cytaVex.apps.Module.Clients.Models;

public class AddEditTagViewModel : ReactiveValidationObject
{
    private readonly AddClientViewModel? _vm;
    
    public AddEditTagViewModel(AddClientViewModel vm, bool isEdit = false)
    {
        _vm = vm;
        IsEdit = isEdit;
        
        this.WhenAnyValue(x => x.Tag).Subscribe(_ =>
        {
            if (Tag is null)
            {
                return;
            }

            Name = Tag.Name;
            // Tag.Color is a brush. When it is null, SelectedTagColor becomes null rather than
            // keeping the previous colour.
            SelectedTagColor = Tag.Color?.Color;
        });

        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsNameAlreadyExist,
                (isIncorrect) => !isIncorrect),
            "The tag name already exists.");

        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsUnknownError,
                (isIncorrect) => !isIncorrect),
            "Unknown error occurred. Try again.");
    }
    
    [Reactive]
    public bool IsEdit { get; set; }

    [Reactive]
    public TagModel? Tag { get; set; }

    [Reactive] 
    public string? Name { get; set; }

    [Reactive] 
    public Color? SelectedTagColor { get; set; } = null;

    [Reactive]
    public bool IsNameAlreadyExist { get; set; }
    
    [Reactive]
    public bool IsUnknownError { get; set; }
    
    public bool IsSaved;

    public void CloseCommand()
    {
        _vm?.CloseAddEditTagView();

        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }

    public ReactiveCommand<Unit, Unit> SaveCommand 
        => ReactiveCommand.CreateFromTask(async () =>
    {
        await Save();
    });

    private async Task Save(bool tryOneMore = true)
    {
        // A blank or whitespace-only name ends the save silently. No service call is made and the
        // flags keep their values.
        if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name))
        {
            return;
        }

        IsNameAlreadyExist = false;
        IsUnknownError = false;

        try
        {
            if (IsEdit)
            {
                // The colour is sent as its ToString form in both branches. The edit call also
                // passes the old name read from Tag before it is overwritten below.
                await ApplicationServiceProvider.TagAppService
                    .UpdateAsync(Tag.Dto.Id, Tag.Name, Name, SelectedTagColor!.ToString()!);
            }
            else
            {
                await ApplicationServiceProvider.TagAppService
                    .CreateAsync(Name, SelectedTagColor.ToString()!);
            }
        }
        catch (AlreadyExistsException e)
        {
            IsNameAlreadyExist = true;
            return;
        }
        catch (Exception e)
        {
            // Only one retry: the nested call gets false, so its own failure sets IsUnknownError.
            if (tryOneMore)
            {
                await Save(false);
            }
            else
            {
                IsUnknownError = true;
            }

            return;
        }
        
        Tag.Name = Name;
        // Requires a selected colour, because .Value is read on the nullable. The brush is rebuilt
        // at full opacity (1) from the chosen colour.
        Tag.Color = new SolidColorBrush(SelectedTagColor!.Value, 1);
        IsSaved = true;

        _vm?.CloseAddEditTagView();

        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }
}
