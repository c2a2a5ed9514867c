namespace CytaVex.Print.Documents;

/// <summary>
/// Who signs a legal act: a person or a company, with its RC, NIF, address,
/// representative and share.
/// </summary>
public sealed record ContractSignatory(
    bool IsCompany,
    string Name,
    string Rc,
    string Nif,
    string Address,
    string Representative,
    string Share);
