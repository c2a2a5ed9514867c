namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>The kind of number a <see cref="TextInputFilterBehavior"/> lets into a text box.</summary>
public enum NumericType
{
    Integer,
    Double,
    Decimal,
    Currency
}
