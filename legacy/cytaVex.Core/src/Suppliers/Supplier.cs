/*
 * A supplier company stored in suppliers.Supplier, with its contacts, contact channels, optional
 * country and category, tax and registration numbers, and the projects it works on through
 * SupplierProject rows.
 */
using Abp.Application.Editions;
using Abp.Domain.Entities.Auditing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace cytaVex.Suppliers
{
    [Table("Supplier", Schema = "suppliers")]
    public class Supplier : FullAuditedEntity<Guid>
    {
        public Collection<SupplierContacts> Contacts { get; set; }

        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }

        [ForeignKey("CountryId")]
        public Guid? CountryId { get; set; }

        public Clients.Country Country { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyCity { get; set; }
        public Guid? ProfilePictureId { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }

        public List<SupplierProject> Projects { get; set; }
        public Category Category { get; set; }

        public Guid? CategoryId { get; set; }
        public string Tva { get; set; }
        /// <summary>
        /// IsTvaApplicable is kept apart from the Tva text, so a supplier may hold a Tva value
        /// while the flag is false.
        /// </summary>
        public bool IsTvaApplicable { get; set; }
        public string Nis { get; set; }
        public string CompantRegistrationNumber { get; set; }

        /// <summary>
        /// TagIds is one string column rather than a relation to Tag rows.
        /// </summary>
        public string TagIds { get; set; }
    }
}
