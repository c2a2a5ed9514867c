using CytaVex.Ai;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Ai.Services;

/// <summary>
/// The embedding vectors of the indexed records, one row per chunk (<see cref="AiEmbedding"/>),
/// and the search by meaning over them: cosine similarity against the query vector, best chunk
/// per record.
/// </summary>
public class AiEmbeddingStoreService : IAiEmbeddingStore
{
    private readonly IRepository<AiEmbedding, Guid> _embeddings;
    private readonly IUnitOfWork _unitOfWork;

    public AiEmbeddingStoreService(IRepository<AiEmbedding, Guid> embeddings, IUnitOfWork unitOfWork)
    {
        _embeddings = embeddings;
        _unitOfWork = unitOfWork;
    }

    public async Task<IReadOnlyDictionary<int, string>> HashesAsync(string entityKind, Guid entityId)
        => await _embeddings.GetAll()
            .Where(e => e.EntityKind == entityKind && e.EntityId == entityId)
            .ToDictionaryAsync(e => e.Chunk, e => e.ContentHash);

    public async Task<UpsertOutcome> UpsertAsync(string entityKind, Guid entityId, string model, IReadOnlyList<EmbeddedChunk> chunks)
    {
        var stored = await _embeddings.GetAll()
            .Where(e => e.EntityKind == entityKind && e.EntityId == entityId)
            .ToListAsync();
        int added = 0, updated = 0, skipped = 0;
        foreach (var chunk in chunks)
        {
            var row = stored.FirstOrDefault(e => e.Chunk == chunk.Chunk);
            if (row != null && row.ContentHash == chunk.ContentHash && row.Model == model)
            {
                skipped++;
                continue;
            }
            if (row == null)
            {
                row = new AiEmbedding { Id = Guid.NewGuid(), EntityKind = entityKind, EntityId = entityId, Chunk = chunk.Chunk };
                await _embeddings.InsertAsync(row);
                added++;
            }
            else
            {
                updated++;
            }
            row.Text = chunk.Text;
            row.Model = model;
            row.ContentHash = chunk.ContentHash;
            row.Vector = ToBytes(chunk.Vector);
        }

        // Chunks the record no longer has (it got shorter) go.
        var kept = chunks.Select(c => c.Chunk).ToHashSet();
        var removed = stored.Where(e => !kept.Contains(e.Chunk)).ToList();
        _embeddings.RemoveRange(removed);
        await _unitOfWork.SaveChangesAsync();
        return new UpsertOutcome(added, updated, skipped, removed.Count);
    }

    public async Task DeleteAsync(string entityKind, Guid entityId)
    {
        var rows = await _embeddings.GetAll()
            .Where(e => e.EntityKind == entityKind && e.EntityId == entityId)
            .ToListAsync();
        _embeddings.RemoveRange(rows);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<IReadOnlyList<SemanticHit>> SearchAsync(float[] query, IReadOnlyCollection<string> allowedKinds, int top = 8)
    {
        var rows = await _embeddings.GetAll()
            .Where(e => allowedKinds.Contains(e.EntityKind))
            .Select(e => new { e.EntityKind, e.EntityId, e.Text, e.Vector })
            .ToListAsync();
        return rows
            .Select(r => new SemanticHit(r.EntityKind, r.EntityId, r.Text, Cosine(query, ToFloats(r.Vector))))
            .GroupBy(h => (h.EntityKind, h.EntityId))
            .Select(g => g.OrderByDescending(h => h.Score).First())
            .OrderByDescending(h => h.Score)
            .Take(top)
            .ToList();
    }

    private static byte[] ToBytes(float[] vector)
    {
        var bytes = new byte[vector.Length * sizeof(float)];
        Buffer.BlockCopy(vector, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    private static float[] ToFloats(byte[] bytes)
    {
        var vector = new float[bytes.Length / sizeof(float)];
        Buffer.BlockCopy(bytes, 0, vector, 0, vector.Length * sizeof(float));
        return vector;
    }

    /// <summary>Cosine of the angle between two vectors; 0 when they differ in length or one is null.</summary>
    public static double Cosine(float[] a, float[] b)
    {
        if (a.Length == 0 || a.Length != b.Length) return 0;
        double dot = 0, na = 0, nb = 0;
        for (var i = 0; i < a.Length; i++)
        {
            dot += a[i] * b[i];
            na += a[i] * a[i];
            nb += b[i] * b[i];
        }
        return na == 0 || nb == 0 ? 0 : dot / (Math.Sqrt(na) * Math.Sqrt(nb));
    }
}
