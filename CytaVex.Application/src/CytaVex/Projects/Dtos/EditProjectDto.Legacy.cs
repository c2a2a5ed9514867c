/*
 * Inbound project edit payload mapped onto Project. It holds descriptive fields, status, date and
 * reference price. Blocs, premises and parkings come as nested edit DTOs, so one request can carry
 * the whole project tree.
 */
using cytaVex.Projects.Blocs.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;
using cytaVex.Enums;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
namespace cytaVex.Projects.Dtos;


    [AutoMapTo(typeof(Project))]
    public class EditProjectDto : EntityDto<Guid>
    {
        public EditProjectDto()
        {
        }

        [Required]
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Both coordinates default to placeholder text, which is kept when the client leaves them
        /// out.
        /// </summary>
        public string Latitude { get; set; } = "Latitude";
        public string Longitute { get; set; } = "Longitute";
        public string Description { get; set; }
        [Required]
        public bool IsDraft { get; set; }
        public List<EditBlocDto> Blocs { get; set; }
        public List<EditPremiseDto> Premises { get; set; }
        public List<EditParkingDto> Parkings { get; set; }
        public ProjectStatus CurrentProjectStatus { get; set; }
        public DateTime ProjectDate { get; set; }
        public decimal? ReferencePriceByM2 { get; set; }
    }
