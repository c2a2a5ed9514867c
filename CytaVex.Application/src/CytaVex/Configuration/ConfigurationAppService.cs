/*
 * Saves company details as one JSON string in the setting named "Company_Detail" and reads them
 * back; the save method creates or overwrites that single row, and the read method deserializes
 * it.
 */
using System.Text.Json;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Domain.Repositories;
using cytaVex.Configuration.Dto;

namespace cytaVex.Configuration;

public class ConfigurationAppService : cytaVexAppServiceBase, IConfigurationAppService
{
    private readonly IRepository<Setting, long> _settingRepository;

    public ConfigurationAppService(IRepository<Setting, long> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    [AbpAllowAnonymous]
    public async Task ComapnySetting(CompanySettingDto input)
    {
        // Both methods look up this same name, so a save is seen by the next read, and each save
        // replaces the whole stored DTO.
        var set = _settingRepository.FirstOrDefault(o => o.Name.Equals("Company_Detail"));

        if (set is null)
            set = new Setting
            {
                Name = "Company_Detail",
                Value = JsonSerializer.Serialize(input)
            };
        else
            set.Value = JsonSerializer.Serialize(input);
        _settingRepository.InsertOrUpdate(set);
        return;
    }

    [AbpAllowAnonymous]
    public async Task<CompanySettingDto> GetComapnySetting()
    {
        var look = _settingRepository.FirstOrDefault(o => o.Name.Equals("Company_Detail"));

        // Before any save, callers get empty strings for Name, Email, Address and Phone, while
        // ImageUrl stays null.
        if (look is null)
            return JsonSerializer.Deserialize<CompanySettingDto>(JsonSerializer.Serialize(new CompanySettingDto
            {
                Name = "",
                Email = "",
                Address = "",
                Phone = ""
            }));

        // Deserialize throws if the stored value is not valid JSON.
        return JsonSerializer.Deserialize<CompanySettingDto>(look.Value);
    }
}
