using CytaVex.Authorization.Users;
using Mapster;

namespace CytaVex.Users.Dto;

/// <summary>
/// User ↔ DTO maps: a read user carries its full name and never its password hash.
/// </summary>
public class UserMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<User, UserDto>()
            .Map(dto => dto.FullName, user => ((user.Name ?? "") + " " + (user.Surname ?? "")).Trim())
            .Ignore(dto => dto.Password);
    }
}
