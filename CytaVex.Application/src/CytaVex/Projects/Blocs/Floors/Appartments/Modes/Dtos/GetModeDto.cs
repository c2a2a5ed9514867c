/*
 * Holds a Mode's name, description and creation time, plus a selection flag that is not persisted.
 * Only the flag raises change notifications, so views bound to it can follow selection.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;
using ReactiveUI;
using Splat;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos
{
    /// <summary>
    /// Mapster fills matching properties from Mode (ModeMapProfile).
    /// </summary>
    public class GetModeDto : EntityDto<Guid>, IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
    {
        public string Name { get; set; }
        public string Description { get; set; }
        [NotMapped]
        bool _isSelected;
        /// <summary>
        /// Setting IsSelected to its current value returns early, so PropertyChanged fires only on
        /// a real change. NotMapped marks the flag and its backing field as having no database
        /// column.
        /// </summary>
        [NotMapped]
        public bool IsSelected { get => _isSelected; set { if (_isSelected == value) return; _isSelected = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected))); } }

        public DateTime CreationTime { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        public void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // The null check skips raising when nothing has subscribed.
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Together with RaisePropertyChanged, this meets the IReactiveObject contract that
        /// ReactiveUI uses to raise notifications on this object.
        /// </summary>
        public void RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            PropertyChanging?.Invoke(this, args);
        }
    }
}
