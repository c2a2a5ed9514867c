/*
 * Per-project totals mapped both ways with ProjectStats. They count premises, blocs, floors,
 * apartments by sales state and parkings, and hold total size plus price and payment sums.
 */
using Abp.Application.Services.Dto;
using System;
using Abp.AutoMapper;
using cytaVex.Projects;
using Abp.Domain.Entities;

namespace cytaVex.Projects.Dtos
{
    [AutoMap(typeof(ProjectStats))]
    public class ProjectStatsDto : EntityDto<Guid>
    {
        public int PremiseCount { get; set; }
        public int BlocCount { get; set; }
        public int FloorCount { get; set; }
        public int ApartmentCount { get; set; }
        public int AvailableApartmentCount { get; set; }
        public int SoldApartmentCount { get; set; }
        public int ReserveApartmentCount { get; set; }
        public int ParkingCount { get; set; }
        public double TotalSize { get; set; }
        /// <summary>
        /// The money sums are nullable, so an absent sum stays distinct from zero.
        /// </summary>
        public decimal? TotalPrice { get; set; }
        public decimal? PaymentByClient { get; set; }
        public decimal? PaymentBySupplier { get; set; }
        public decimal? TotalPayment { get; set; }
        public double PrograssBar { get; set; }
    }
}
