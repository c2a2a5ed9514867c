/*
 * Edits one nightly-rate season of a listing, either blank or prefilled from the context's Edit
 * season. The form shows an inclusive last night, while the saved DTO holds an exclusive To date.
 * Saving sends the DTO through the season service and closes the sliding panel with this instance;
 * cancelling closes it with null. Service failures become a localized EditorError.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Listings;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace CytaVex.Modules.Listings.ViewModels;

public class AddEditSeasonViewModel : LazyLoadedViewModelBase
{
    private readonly IListingRateSeasonAppService _seasons; private readonly SeasonEditorContext _context;
    public AddEditSeasonViewModel(IListingRateSeasonAppService seasons, SeasonEditorContext context)
    {
        _seasons=seasons; _context=context;
        // To is exclusive, so a To of the 8th shows the last night as the 7th; a null
        // MinimumNights shows as 0.
        if(context.Edit!=null){Name=context.Edit.Name;From=context.Edit.From;LastNight=context.Edit.To.AddDays(-1);NightlyRate=context.Edit.NightlyRate;MinimumNights=context.Edit.MinimumNights??0;}
        SaveCommand=ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand=ReactiveCommand.Create(()=>SlidingContentService.Instance.CloseSlidingContent<AddEditSeasonViewModel>(null));
        // CanSave is computed, so its change notice is raised by hand whenever one of its inputs
        // changes.
        this.WhenAnyValue(x=>x.Name,x=>x.From,x=>x.LastNight,x=>x.NightlyRate).Subscribe(_=>this.RaisePropertyChanged(nameof(CanSave)));
        Loaded(true);
    }

    public string EditorTitle=>LanguageLocalizer.Instance[_context.Edit==null?"SeasonNew":"SeasonEdit"];
    [ReactiveUI.Fody.Helpers.Reactive] public string Name {get;set;}=string.Empty;
    [ReactiveUI.Fody.Helpers.Reactive] public DateTime? From {get;set;}=DateTime.Today;
    [ReactiveUI.Fody.Helpers.Reactive] public DateTime? LastNight {get;set;}=DateTime.Today.AddDays(30);
    [ReactiveUI.Fody.Helpers.Reactive] public decimal NightlyRate {get;set;}
    [ReactiveUI.Fody.Helpers.Reactive] public decimal MinimumNights {get;set;}
    [ReactiveUI.Fody.Helpers.Reactive] public string EditorError {get;set;}=string.Empty; public bool HasError=>!string.IsNullOrWhiteSpace(EditorError);
    /// <summary>
    /// From and LastNight on the same day still pass, giving a one-night season.
    /// </summary>
    public bool CanSave=>!string.IsNullOrWhiteSpace(Name)&&From is {} f&&LastNight is {} l&&l.Date>=f.Date&&NightlyRate>0;
    public ReactiveCommand<System.Reactive.Unit,System.Reactive.Unit> SaveCommand {get;} public ReactiveCommand<System.Reactive.Unit,System.Reactive.Unit> CancelCommand {get;}
    protected override Task OnLoadAsync()=>Task.CompletedTask;
    private async Task SaveAsync()
    {
        if(!CanSave)return;
        // A Guid.Empty Id marks a new season. MinimumNights below 1 is sent as null; other values
        // are truncated, so 2.5 sends 2.
        EditorError=string.Empty;try{await _seasons.SaveAsync(new SaveListingRateSeasonDto{Id=_context.Edit?.Id ?? Guid.Empty,RowVersion=_context.Edit?.RowVersion,ListingId=_context.ListingId,Name=Name,From=From!.Value,To=LastNight!.Value.AddDays(1),NightlyRate=NightlyRate,MinimumNights=MinimumNights<1?null:(int)MinimumNights});SlidingContentService.Instance.CloseSlidingContent<AddEditSeasonViewModel>(this);}
        catch(Exception ex){EditorError=LanguageLocalizer.Instance[ex.Message];this.RaisePropertyChanged(nameof(HasError));}
    }
}
