/*
 * A named facade choice stored in projects.ApartmentFacades; Apartments is the inverse side of
 * Apartment.ApartmentFacadeId, which each apartment must set.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("ApartmentFacades", Schema = "projects")]
    public class ApartmentFacade : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }

        public List<Apartment> Apartments { get; set; }
    }
}
