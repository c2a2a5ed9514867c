/*
 * Project is the root of the property tree, stored in projects.Projects and derived from
 * CompanyEntityBase. It owns premises, parkings and blocs, links suppliers through SupplierProject
 * rows and has one ProjectStats row keyed by ProjectId. It also keeps location text, a draft flag,
 * the current status and reference prices.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Enums;
using CytaVex.Suppliers;
using CytaVex.Company;

namespace CytaVex.Projects
{
    [Table("Projects", Schema = "projects")]
    public class Project : CompanyEntityBase<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Latitude { get; set; }
        public string Longitute { get; set; }
        public string Description { get; set; }
        public List<Premise> Premises { get; set; }
        public List<Parking> Parkings { get; set; }
        public List<Bloc> Blocs { get; set; }

        public bool IsDraft { get; set; }

        public List<SupplierProject> Suppliers { get; set; }
        public ProjectStats ProjectStats { get; set; }

        public ProjectStatus CurrentProjectStatus { get; set; }

        public DateTime? ProjectDate { get; set; }

        public List<Agenda.Agenda> Agendas { get; set; }

        /// <summary>
        /// Both reference prices are nullable, so readers must handle a project with none set.
        /// </summary>
        public decimal? ReferencePriceByM2 { get; set; }

        public decimal? ReferencePriceByParking { get; set; }

        // Read by the semantic cards (SemanticCardsService).
        public ProjectStatus ProjectStageKind => CurrentProjectStatus;
        /// <summary>
        /// ProjectNo is NotMapped, so it is null after a load until set in memory.
        /// </summary>
        [NotMapped] public string? ProjectNo { get; set; }
    }
}
