using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Ai;

/// <summary>
/// The local models that ship, and the role each one serves.
/// </summary>
public static class LocalAiCatalog
{
    /// <summary>The default conversation model.</summary>
    public const string DefaultConversationModel = "qwen3:8b";

    /// <summary>The default vision model.</summary>
    public const string DefaultVisionModel = "qwen2.5vl:7b";

    /// <summary>The default embedding model.</summary>
    public const string DefaultEmbeddingModel = "bge-m3";

    /// <summary>The models that ship.</summary>
    public static IReadOnlyList<LocalAiCatalogEntry> Entries { get; } =
    [
        new LocalAiCatalogEntry(
            "qwen3:4b",
            LocalAiModelRole.Conversation,
            nameof(Texts.AiModelChatLightLabel),
            nameof(Texts.AiModelChatLightText),
            false),

        new LocalAiCatalogEntry(
            "qwen3:8b",
            LocalAiModelRole.Conversation,
            nameof(Texts.AiModelChatStandardLabel),
            nameof(Texts.AiModelChatStandardText),
            true),

        new LocalAiCatalogEntry(
            "qwen3:14b",
            LocalAiModelRole.Conversation,
            nameof(Texts.AiModelChatLargeLabel),
            nameof(Texts.AiModelChatLargeText),
            false),

        new LocalAiCatalogEntry(
            "qwen2.5vl:7b",
            LocalAiModelRole.Vision,
            nameof(Texts.AiModelVisionLabel),
            nameof(Texts.AiModelVisionText),
            false),

        new LocalAiCatalogEntry(
            "bge-m3",
            LocalAiModelRole.Embedding,
            nameof(Texts.AiModelEmbeddingLabel),
            nameof(Texts.AiModelEmbeddingText),
            false),
    ];

    /// <summary>True when <paramref name="name"/> is a model that ships.</summary>
    public static bool Holds(string? name)
        => !string.IsNullOrWhiteSpace(name)
           && Entries.Any(entry => SameModel(entry.Name, name.Trim()));

    /// <summary>
    /// Compares two model names, with or without their tag.
    /// </summary>
    public static bool SameModel(string tagged, string wanted)
        => tagged == wanted
           || tagged.Split(':')[0] == wanted
           || wanted.Split(':')[0] == tagged;
}
