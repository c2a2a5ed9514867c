using Avalonia.Metadata;

// The library's XAML namespace: xmlns:mvvm="https://cytavex.fr/mvvm" reaches its controls and
// markup extensions.
[assembly: XmlnsDefinition("https://cytavex.fr/mvvm", "CytaVex.Apps.MVVM.Controls")]
[assembly: XmlnsDefinition("https://cytavex.fr/mvvm", "CytaVex.Apps.MVVM.Extensions")]
[assembly: XmlnsDefinition("https://cytavex.fr/mvvm", "CytaVex.Apps.MVVM.Behaviors")]
[assembly: XmlnsDefinition("https://cytavex.fr/mvvm", "CytaVex.Apps.MVVM.Converters")]
