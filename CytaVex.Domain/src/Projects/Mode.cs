/*
 * Named mode in the Modes table of the projects schema. It is tied to apartments only through
 * ApartmentMode rows.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    /// <summary>
    /// Linked many-to-many to apartments through ApartmentMode join rows.
    /// </summary>
    [Table("Modes", Schema = "projects")]
    public class Mode : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// There is no initializer, so a new Mode holds null here until the list is set or loaded.
        /// </summary>
        public List<ApartmentMode> AppartmentModes { get; set; }

    }
}
