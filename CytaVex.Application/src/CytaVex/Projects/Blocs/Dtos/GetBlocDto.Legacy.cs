/*
 * Output shape mapped from a Bloc, with its floors and owning project id, plus a floor count
 * derived from the list.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Floors.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Dtos
{
    [AutoMapFrom(typeof(Bloc))]
    public class GetBlocDto: EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }
        public List<GetFloorDto> Floors { get; set; }

        [Required]
        public Guid ProjectId { get; set; }
        /// <summary>
        /// Computed from the Floors list on every read; the empty setter discards assigned values,
        /// so the count always follows the list.
        /// </summary>
        public int FloorsCount { get { return Floors.Count; } set { } }
    }
}
