/*
 * Registers AutoMapper maps in both directions between UserLocal and CreateUserDto, so either type
 * can be copied onto the other.
 */
using Abp.AutoMapper;
using AutoMapper;
using cytaVex.Users.Dto;

namespace cytaVex.Modules.Settings.Models;

public class SettingLocalProfile : Profile
{
    public SettingLocalProfile()
    {
        CreateMap<UserLocal, CreateUserDto>();
        CreateMap<CreateUserDto, UserLocal>();
    }

}
