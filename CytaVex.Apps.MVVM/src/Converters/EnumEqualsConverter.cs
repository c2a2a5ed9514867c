namespace CytaVex.Apps.MVVM.Converters;

/// <summary>True when an enum value equals the parameter (the value itself or its name).</summary>
public class EnumEqualsConverter : EqualityConverter
{
}
