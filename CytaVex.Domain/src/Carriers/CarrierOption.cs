namespace CytaVex.Carriers;

/// <summary>
/// Le porteur, plus son libellé — voir <see cref="CarrierRef"/>.
/// </summary>
public sealed record CarrierOption(CarrierRef Carrier, string Name, string KindLabel);
