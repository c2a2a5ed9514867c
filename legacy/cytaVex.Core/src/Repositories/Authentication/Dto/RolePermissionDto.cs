/*
 * A flat copy of a role permission row, with optional tenant and creator ids and a grant flag.
 */
using System;

namespace cytaVex.Repositories.Authentication.Dto;

public class RolePermissionDto
{
    public int RoleId { get; set; }

    public int? TenantId { get; set; }

    public string Name { get; set; }

    public bool IsGranted { get; set; }

    public DateTime CreationTime { get; set; }

    public int? CreatorUserId { get; set; }

    public int Id { get; set; }
}
