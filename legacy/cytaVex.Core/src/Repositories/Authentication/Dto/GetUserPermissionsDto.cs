/*
 * One permission name, the role it belongs to, and whether it is granted.
 */
namespace cytaVex.Repositories.Authentication.Dto;

public class GetUserPermissionsDto
{
    public string Name { get; set; }
    public int RoleId { get; set; }
    public bool IsGranted { get; set; }
}
