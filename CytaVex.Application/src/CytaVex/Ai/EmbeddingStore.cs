using System;

namespace CytaVex.Ai;

/// <summary>
/// A single stored chunk: its text, its embedding vector and a content hash.
/// </summary>
public sealed record EmbeddedChunk(int Chunk, string Text, float[] Vector, string ContentHash);

/// <summary>A semantic hit: a chunk, its owning entity and a similarity score.</summary>
public sealed record SemanticHit(
    string EntityKind,
    Guid EntityId,
    string Text,
    double Score);
