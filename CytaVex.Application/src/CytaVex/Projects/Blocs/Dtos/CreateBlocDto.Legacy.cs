/*
 * Input shapes mapped onto a Bloc entity. One carries a required name and nested floor inputs; the
 * other carries a count and a required project id.
 */
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Floors.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Dtos
{
    [AutoMapTo(typeof(Bloc))]
    public class CreateBlocDto
    {
        [Required]
        public string Name { get; set; }
        public List<CreateFloorDto> Floors { get; set; }

    }
    [AutoMapTo(typeof(Bloc))]
    public class CreateBlocsDto
    {
        /// <summary>
        /// Number of blocs requested for the project given by ProjectId.
        /// </summary>
        public int BlocsCount { get; set; }
        [Required]
        public Guid ProjectId { get; set; }
    }
}
