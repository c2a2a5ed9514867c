using CytaVex.Configuration.Dto;
using CytaVex.Finance;
using Mapster;

namespace CytaVex.Configuration;

/// <summary>
/// Profil Mapster pour <see cref="BankAccount"/> ↔ <see cref="BankAccountDto"/>.
/// </summary>
public class BankAccountMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // Both directions are registered with no custom rules, so members map by name.
        config.NewConfig<BankAccount, BankAccountDto>();
        config.NewConfig<BankAccountDto, BankAccount>();
    }
}
