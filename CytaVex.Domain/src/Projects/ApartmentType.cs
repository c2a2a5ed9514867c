/*
 * A named apartment category in projects.ApartmentTypes, referenced optionally by
 * Apartment.ApartmentTypeId; only the name is required.
 */
using CytaVex.Domain;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("ApartmentTypes", Schema = "projects")]
    public class ApartmentType : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
