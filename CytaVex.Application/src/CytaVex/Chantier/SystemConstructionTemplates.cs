namespace CytaVex.Chantier;

/// <summary>
/// The construction templates delivered with the product: each a named sequence of phases with
/// their weight in the site's progress and their standard duration. They are seeded once per
/// company (matched by name) and may then be edited like any template. The keys name their texts
/// in the language tables.
/// </summary>
public static class SystemConstructionTemplates
{
    public static IReadOnlyList<(string Key, string Name, string Description,
        IReadOnlyList<(string Key, string Name, decimal Weight, int DurationDays)> Phases)> All { get; } =
    [
        ("CollectiveBuilding", "Immeuble collectif", "Résidence de plusieurs étages, du terrassement à la réception.",
        [
            ("Earthworks", "Terrassement", 5m, 30),
            ("Foundations", "Fondations", 10m, 45),
            ("StructuralWork", "Gros œuvre", 35m, 240),
            ("WeatherTight", "Clos et couvert", 15m, 90),
            ("SecondWork", "Second œuvre", 20m, 150),
            ("Finishing", "Finitions", 10m, 90),
            ("Handover", "Réception et livraison", 5m, 30),
        ]),
        ("DetachedHouse", "Villa individuelle", "Maison individuelle sur sa parcelle.",
        [
            ("Earthworks", "Terrassement", 5m, 10),
            ("Foundations", "Fondations", 10m, 20),
            ("StructuralWork", "Gros œuvre", 35m, 90),
            ("WeatherTight", "Clos et couvert", 15m, 30),
            ("SecondWork", "Second œuvre", 20m, 60),
            ("Finishing", "Finitions", 10m, 30),
            ("Handover", "Réception et livraison", 5m, 10),
        ]),
        ("Renovation", "Rénovation", "Réhabilitation d'un bâtiment existant.",
        [
            ("Demolition", "Curage et démolition", 15m, 30),
            ("StructuralWork", "Gros œuvre", 25m, 60),
            ("SecondWork", "Second œuvre", 35m, 90),
            ("Finishing", "Finitions", 20m, 45),
            ("Handover", "Réception et livraison", 5m, 10),
        ]),
    ];

    /// <summary>Text key of a system template's name; null when the name is no system template.</summary>
    public static string TemplateKey(string name) =>
        All.FirstOrDefault(t => t.Name == name) is { Key: { } key } ? "ConstructionTemplate" + key : null;

    /// <summary>Text key of a system template's description; null when the name is no system template.</summary>
    public static string TemplateDescriptionKey(string name) =>
        TemplateKey(name) is { } key ? key + "Description" : null;

    /// <summary>Text key of a system phase's name; null when no system template has that phase.</summary>
    public static string PhaseKey(string name) =>
        All.SelectMany(t => t.Phases).FirstOrDefault(p => p.Name == name) is { Key: { } key } ? "ConstructionPhase" + key : null;
}
