/*
 * Supplier data-transfer object that also serves as a ReactiveUI-observable view model for
 * display. Plain auto-properties carry the supplier record, while a few unmapped display fields
 * (profile-picture state, owner name) push change notifications through the IReactiveObject raise
 * methods at the end of the class. Computed properties derive a follow-up-overdue flag and the
 * resource keys for the status badge colours from the stored status and dates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Finance;
using ReactiveUI;

namespace CytaVex.Suppliers.Dtos
{
    public class GetSupplierDto : EntityDto<Guid>, IReactiveObject
    {
        private Boolean isProfilePictureLoaded;

        /// <summary>
        /// [NotMapped] keeps this UI-only flag out of the entity mapping; the setter returns early
        /// on an equal value, so bound views hear only real changes.
        /// </summary>
        [NotMapped]
        public Boolean IsProfilePictureLoaded
        {
            get => this.isProfilePictureLoaded;
            set
            {
                if (this.isProfilePictureLoaded == value) return;
                this.isProfilePictureLoaded = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("IsProfilePictureLoaded"));
            }
        }

        private string _ownerName = string.Empty;

        private Object? _profilePicture;

        /// <summary>
        /// Change detection uses reference equality, so assigning a different instance with equal
        /// content still raises a notification.
        /// </summary>
        [NotMapped]
        public Object? ProfilePicture
        {
            get => this._profilePicture;
            set
            {
                if (ReferenceEquals(this._profilePicture, value)) return;
                this._profilePicture = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("ProfilePicture"));
            }
        }

        /// <summary>
        /// Declared with new, so it hides any inherited OwnerName; code that reaches the object
        /// through a base-typed reference bypasses this notifying setter.
        /// </summary>
        [NotMapped]
        public new String OwnerName
        {
            get => this._ownerName;
            set
            {
                if (this._ownerName == value) return;
                this._ownerName = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("OwnerName"));
            }
        }

        /// <summary>
        /// Read-only alias that always returns CompanyName, so it has no setter or notification of
        /// its own.
        /// </summary>
        public String Name => this.CompanyName;
        public String CompanyName { get; set; }
        public String? Email { get; set; }
        public String? Phone { get; set; }
        public String? Fax { get; set; }
        public String? Website { get; set; }
        public String? Country { get; set; }
        public String? CompanyAddress { get; set; }
        public String? CompanyCity { get; set; }
        public Guid? ProfilePictureId { get; set; }
        public String? Facebook { get; set; }
        public String? Instagram { get; set; }
        public String? Twitter { get; set; }
        public List<SupplierProject>? Projects { get; set; }
        public List<Category>? Categories { get; set; }
        public String? TagIds { get; set; }
        public List<TagDto>? Tags { get; set; }
        public String? Tva { get; set; }
        public Boolean IsTvaApplicable { get; set; }
        public String? Nis { get; set; }
        public String? CompantRegistrationNumber { get; set; }
        public List<BankAccount>? BankAccounts { get; set; }

        public SupplierStatus Status { get; set; }
        public Int32? Rating { get; set; }
        public Int32? PaymentTermsDays { get; set; }
        public String? ContractNotes { get; set; }
        public DateTime? NextFollowUpDate { get; set; }
        public DateTime? LastInteractionAt { get; set; }

        /// <summary>
        /// Compares calendar dates on the local clock: a follow-up due today is not overdue, one
        /// due yesterday at 23:59 is, and a null date is never overdue.
        /// </summary>
        public Boolean IsFollowUpOverdue => this.NextFollowUpDate.HasValue && this.NextFollowUpDate.Value.Date < DateTime.Now.Date;

        /// <summary>
        /// Returns a brush resource key rather than a colour; Prospect and EnCoursEvaluation share
        /// a background, and any unlisted status falls back to gray.
        /// </summary>
        public String StatusBgKey => this.Status switch
        {
            SupplierStatus.Prospect => "BlueBackgroundBrush",
            SupplierStatus.EnCoursEvaluation => "BlueBackgroundBrush",
            SupplierStatus.Actif => "LightGreenBrush2",
            SupplierStatus.Inactif => "LightYellowBrush",
            SupplierStatus.EnLitige => "LightRedBrush",
            _ => "GrayBackgroundBrush",
        };

        /// <summary>
        /// Foreground pairs with the background above, so Prospect and EnCoursEvaluation differ
        /// only here.
        /// </summary>
        public String StatusFgKey => this.Status switch
        {
            SupplierStatus.Prospect => "BlueBrush",
            SupplierStatus.EnCoursEvaluation => "SaturatedBlueBrush",
            SupplierStatus.Actif => "GreenBrush",
            SupplierStatus.Inactif => "BrownBrush",
            SupplierStatus.EnLitige => "RedBrush",
            _ => "GrayBrush",
        };

        public event PropertyChangedEventHandler? PropertyChanged;

        public event PropertyChangingEventHandler? PropertyChanging;

        /// <summary>
        /// Null-conditional invoke makes the raise a no-op when nothing is subscribed.
        /// </summary>
        public void RaisePropertyChanged(PropertyChangedEventArgs args) => this.PropertyChanged?.Invoke(this, args);

        public void RaisePropertyChanging(PropertyChangingEventArgs args) => this.PropertyChanging?.Invoke(this, args);
    }
}
