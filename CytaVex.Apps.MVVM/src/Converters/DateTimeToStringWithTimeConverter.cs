namespace CytaVex.Apps.MVVM.Converters;

/// <summary>A date with its time ("g"), in the current language.</summary>
public class DateTimeToStringWithTimeConverter : DateTimeToStringConverter
{
    public DateTimeToStringWithTimeConverter()
    {
        Format = "g";
    }
}
