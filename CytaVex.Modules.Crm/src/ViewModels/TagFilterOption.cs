/*
 * Wraps one tag for a filter list, exposing its name and a selection flag that raises change
 * notifications when toggled.
 */
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>一个可筛选标签 + 是否已选（标签筛选）。</summary>
public sealed class TagFilterOption : ReactiveObject
{
    public TagFilterOption(TagDto dto)
    {
        Dto = dto;
    }

    public TagDto Dto { get; }
    public string Name => Dto.Name;

    [Reactive] public bool IsSelected { get; set; }
}
