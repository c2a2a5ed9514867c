/*
 * Contract for saving and reading company settings as one CompanySettingDto.
 */
using cytaVex.Configuration.Dto;
using System.Threading.Tasks;

namespace cytaVex.Configuration;
public interface IConfigurationAppService
{
    Task ComapnySetting(CompanySettingDto input);
    Task<CompanySettingDto> GetComapnySetting();


}
