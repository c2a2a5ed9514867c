using System;

namespace CytaVex.MultiTenancy;

/// <summary>
/// A tenant of the installation; the program runs with its one default tenant.
/// </summary>
public class Tenant
{
    public int Id { get; set; }
    public string TenancyName { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreationTime { get; set; } = DateTime.Now;
}
