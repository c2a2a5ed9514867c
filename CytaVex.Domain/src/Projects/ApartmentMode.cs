/*
 * Links one Mode to one Apartment, both required, in projects.ApartmentModes; ApartmentName and
 * FloorName are NotMapped display values that stay empty unless a caller copies them in.
 */
using CytaVex.Domain;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("ApartmentModes", Schema = "projects")]

    public class ApartmentMode : FullAuditedEntity<Guid>
    {
        [Required]
        public Guid ModeId { get; set; }
        public virtual Mode Mode { get; set; }

        [Required]
        public Guid ApartmentId { get; set; }

        [NotMapped]
        public string ApartmentName { get; set; }

        [NotMapped]
        public string FloorName { get; set; }
        public virtual Apartment Apartment { get; set; }
    }
}
