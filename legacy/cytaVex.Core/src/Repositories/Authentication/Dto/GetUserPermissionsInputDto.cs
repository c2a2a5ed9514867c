/*
 * A filter for permission lookups, where both the user id and the role id are optional.
 */
namespace cytaVex.Repositories.Authentication.Dto;

public class GetUserPermissionsInputDto
{
    public long? UserId { get; set; }

    public int? RoleId { get; set; }
}
