/*
 * Read-side data shapes for a client and its related profession, tag and group records, each keyed
 * by a Guid through ABP's EntityDto. ABP's AutoMapper integration builds a map from each entity
 * named in AutoMapFrom and copies properties whose names match. When a client is mapped, its
 * nested Group and Profession values go through the GroupDto and ProfessionDto maps declared
 * below.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using cytaVex.Projects;
using System;

namespace cytaVex.Clients.Dtos
{
    [AutoMapFrom(typeof(Client))]
    public class GetClientDto : EntityDto<Guid>
    {
        /// <summary>
        /// Under data-annotation validation, a null or empty value fails Required.
        /// </summary>
        [Required]
        public string FirstName { get; set; }

        [Required]
        public string LastName { get; set; }

        /// <summary>
        /// Computed on each read, not stored: "Ana" and "Lee" give "Ana Lee", and a null part
        /// becomes empty, which leaves a stray space.
        /// </summary>
        public string FullName => FirstName + " " + LastName;

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }
        public double Payment { get; set; }
        public DateOnly? BirthDate { get; set; }
        public string BirthPlace { get; set; }

        public List<Apartment> Apartments { get; set; }

        public List<Premise> Premises { get; set; }
        public List<Parking> Parkings { get; set; }

        [NotMapped]
        public bool IsDeleteFromAnOtherPage { get; set; }

        public ClientStatsDto ClientStats { get; set; }

        public string SecondPhone { get; set; }

        public string Facebook { get; set; }

        public string Twitter { get; set; }

        public string Instagram { get; set; }

        public string City { get; set; }

        public Guid? CountryId { get; set; }

        public Guid? ProfilePictureId { get; set; }

        public Guid? GroupId { get; set; }

        /// <summary>
        /// Filled from the client's Group through the GroupDto map, while GroupId holds the key
        /// alongside it.
        /// </summary>
        public GroupDto Group { get; set; }

        public Guid? ProfessionId { get; set; }

        public ProfessionDto Profession { get; set; }

        public string TagIds { get; set; }
    }

    [AutoMapFrom(typeof(Profession))]
    public class ProfessionDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }

    [AutoMapFrom(typeof(Tag))]
    public class TagDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }

    [AutoMapFrom(typeof(Group))]
    public class GroupDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }
}
