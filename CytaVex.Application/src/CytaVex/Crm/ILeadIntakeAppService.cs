using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>Turns captured website enquiries into CRM clients.</summary>
public interface ILeadIntakeAppService
{
    Task<LeadIntakeResultDto> CaptureAsync(IncomingLeadDto lead);
}
