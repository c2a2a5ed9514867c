/*
 * A block of a project in projects.Blocs: it must name a ProjectId and holds the floors, giving
 * the chain Project, Bloc, Floor, Apartment.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("Blocs", Schema = "projects")]
    public class Bloc : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }
        public List<Floor> Floors { get; set; }

        [Required]
        public Guid ProjectId { get; set; }
        public virtual Project Project { get; set; }
    }
}
