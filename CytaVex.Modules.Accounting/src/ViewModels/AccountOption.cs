namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>An account offered in the pickers, shown as "code name".</summary>
public sealed record AccountOption(Guid Id, string Code, string Name)
{
    public string Display => $"{Code} {Name}";

    /// <summary>What the invoice line's account picker shows.</summary>
    public string Label => Display;

    public override string ToString() => Display;
}
