using System;

namespace CytaVex.Company
{
    /// <summary>
    /// Marqueur des entités rattachées à une société.
    /// </summary>
    public interface ICompanyEntity
    {
        /// <summary>
        /// Nullable, so an entity may carry no company at all.
        /// </summary>
        Guid? CompanyId { get; set; }
    }
}
