using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>The filter to save, and the saved segment it came from (null for a new one).</summary>
public sealed record SaveSegmentContext(SegmentFilterDto Filter, ClientSegmentDto? Current = null);

/// <summary>Names the current filter and saves it as a segment, over the current one or as a new one.</summary>
public class SaveSegmentViewModel : ViewModelBase
{
    private readonly IClientSegmentService _segments;
    private readonly SaveSegmentContext _context;

    public SaveSegmentViewModel(IClientSegmentService segments, SaveSegmentContext context)
    {
        _segments = segments;
        _context = context;
        Name = context.Current?.Name ?? string.Empty;
        UpdateCurrent = context.Current is not null;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<SaveSegmentViewModel>());
    }

    [Reactive] public string Name { get; set; }
    /// <summary>Overwrite the segment the filter came from instead of saving a new one.</summary>
    [Reactive] public bool UpdateCurrent { get; set; }
    public bool CanUpdateCurrent => _context.Current is not null;
    [Reactive] public string EditorError { get; set; } = string.Empty;

    /// <summary>The saved segment; null until saved.</summary>
    public ClientSegmentDto? Saved { get; private set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            EditorError = LanguageLocalizer.Instance["SegmentNameRequired"];
            return;
        }
        try
        {
            Saved = await _segments.SaveAsync(new SaveClientSegmentDto
            {
                Id = UpdateCurrent ? _context.Current?.Id : null,
                Name = Name.Trim(),
                Filter = _context.Filter,
            });
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            EditorError = LanguageLocalizer.Instance[ex.Message];
        }
    }
}
