/*
 * Carries the input for creating a supplier: contact details, company name and address, category
 * and bank account lists, and tag ids held as one string.
 */
using System.Collections.Generic;
using CytaVex.Finance;

namespace CytaVex.Suppliers.Dtos
{
    public class CreateSupplierDto
    {
		public string Phone { get; set; }
		public string Email { get; set; }
		public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public List<Category> Categories { get; set; }
        public string TagIds { get; set; }
        public List<BankAccount> BankAccounts { get; set; }
    }
}
