namespace CytaVex.Apps.MVVM.Converters;

/// <summary>The time of a date ("t"), in the current language.</summary>
public class DateTimeToTimeOnlyStringConverter : DateTimeToStringConverter
{
    public DateTimeToTimeOnlyStringConverter()
    {
        Format = "t";
    }
}
