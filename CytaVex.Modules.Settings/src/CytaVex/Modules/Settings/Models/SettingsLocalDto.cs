/*
 * Holds one settings record whose properties raise ReactiveUI change notifications; only SrNo
 * carries a Required validation attribute.
 */
using System.ComponentModel.DataAnnotations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.Modules.Settings.Models;

public class SettingsLocalDto:ReactiveObject
{
    [Required]
    [Reactive] public string SrNo { get; set; }
    [Reactive] public string Name { get; set; }
    [Reactive] public string Description { get; set; }
    [Reactive] public System.DateTime CreationTime { get; set; }

}
