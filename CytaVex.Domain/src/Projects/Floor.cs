/*
 * A named level of a block in projects.Floors; BlocId is required, and the apartments on it point
 * back through their FloorId.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("Floors", Schema = "projects")]
    public class Floor : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }
        public List<Apartment> Apartments { get; set; }

        [Required]
        public Guid BlocId { get; set; }
        public Bloc Bloc { get; set; }
    }
}
