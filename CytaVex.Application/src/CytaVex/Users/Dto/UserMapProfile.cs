/*
 * Registers AutoMapper mappings from the user and create-user DTOs onto User, including versions
 * that ignore Roles and, for UserDto, also CreationTime.
 */
using AutoMapper;
using cytaVex.Authorization.Users;
using Abp.Authorization.Users;

namespace cytaVex.Users.Dto
{
    public class UserMapProfile : Profile
    {
        public UserMapProfile()
        {
            CreateMap<UserDto, User>();
            CreateMap<UserDto, User>().ForMember(x => x.Roles, opt => opt.Ignore()).ForMember(x => x.CreationTime, opt => opt.Ignore());
            CreateMap<CreateUserDto, User>();
            CreateMap<CreateUserDto, User>().ForMember(x => x.Roles, opt => opt.Ignore());
        }
    }
}
