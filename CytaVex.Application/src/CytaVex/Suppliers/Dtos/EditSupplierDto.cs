/*
 * Carries the input for editing a supplier, keyed by the Guid inherited from EntityDto<Guid>. It
 * holds the contact, company, tax, rating, payment-term and social fields, plus project, category
 * and bank account lists. No member has logic.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using CytaVex.Finance;

namespace CytaVex.Suppliers.Dtos
{
    public class EditSupplierDto : EntityDto<Guid>
    {
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public string Country { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyCity { get; set; }
        public Guid? ProfilePictureId { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public List<SupplierProject> Projects { get; set; }
        public List<Category> Categories { get; set; }
        public string TagIds { get; set; }
        public string Tva { get; set; }
        public bool IsTvaApplicable { get; set; }
        public string Nis { get; set; }
        public string CompantRegistrationNumber { get; set; }
        /// <summary>
        /// Rating and PaymentTermsDays are nullable, so a request can leave them unset, which is
        /// distinct from sending zero.
        /// </summary>
        public int? Rating { get; set; }
        public int? PaymentTermsDays { get; set; }
        public string ContractNotes { get; set; }
        public List<BankAccount> BankAccounts { get; set; }
    }
}
