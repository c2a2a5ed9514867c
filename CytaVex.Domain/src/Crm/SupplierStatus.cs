namespace CytaVex.Crm;

public enum SupplierStatus
{
    Prospect = 0,
    EnCoursEvaluation = 1,
    Audit = EnCoursEvaluation,
    Approved = 2,
    Actif = Approved,
    Contracted = 3,
    Partnered = 4,
    Restricted = 5,
    EnLitige = 6,
    Inactif = 7,
    Dormant = Inactif,
    Blacklisted = 8,
}
