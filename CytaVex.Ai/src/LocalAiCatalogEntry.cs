namespace CytaVex.Ai;

/// <summary>A local model that ships: its engine name, its role, and the language keys that present it.</summary>
public sealed record LocalAiCatalogEntry(
    string Name,
    LocalAiModelRole Role,
    string LabelKey,
    string DescriptionKey,
    bool IsRecommended);

/// <summary>The language keys of the catalogue; their texts are in the language tables.</summary>
internal enum Texts
{
    AiModelChatLightLabel,
    AiModelChatLightText,
    AiModelChatStandardLabel,
    AiModelChatStandardText,
    AiModelChatLargeLabel,
    AiModelChatLargeText,
    AiModelVisionLabel,
    AiModelVisionText,
    AiModelEmbeddingLabel,
    AiModelEmbeddingText,
}

/// <summary>A model the local engine holds: its name and its size on disk.</summary>
public sealed record LocalAiModel(string Name, long SizeBytes);

/// <summary>Whether the local engine holds a model of the catalogue.</summary>
public enum EngineModelPresence
{
    Unknown = 0,
    Installed = 1,
    Missing = 2,
}
