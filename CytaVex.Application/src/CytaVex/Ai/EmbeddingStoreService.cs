/*
 * Stores and queries the semantic index of records split into numbered chunks. HashesAsync lets a
 * caller see which chunks changed. UpsertAsync then inserts, replaces, skips or deletes the rows
 * of one record and commits them in a single save. SearchAsync scores every stored chunk of the
 * allowed kinds in memory and returns the best record matches. Vectors are stored as raw float
 * bytes through ToBytes and read back through FromBytes.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Ai;

/// <summary>
/// The semantic index in the database: one <see cref="AiEmbedding"/> row per chunk of a record,
/// with the hash of the text it was embedded from. Search compares the query vector with every
/// stored chunk of the allowed kinds (cosine similarity) and keeps each record's best chunk.
/// </summary>
public class EmbeddingStoreService : AppServiceBase, IAiEmbeddingStore
{
    private readonly IRepository<AiEmbedding, Guid> _rows;
    private readonly IUnitOfWork _unitOfWork;

    public EmbeddingStoreService(IRepository<AiEmbedding, Guid> rows, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _rows = rows;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Maps each chunk number of one record to the hash of its stored text, and is empty for a
    /// record not yet indexed.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, string>> HashesAsync(string entityKind, Guid entityId) =>
        await _rows.GetAll().AsNoTracking()
            .Where(row => row.EntityKind == entityKind && row.EntityId == entityId)
            .ToDictionaryAsync(row => row.Chunk, row => row.ContentHash);

    public async Task<UpsertOutcome> UpsertAsync(string entityKind, Guid entityId, string model, IReadOnlyList<EmbeddedChunk> chunks)
    {
        // Unlike the reads, this query is loaded without AsNoTracking: the rows changed below are
        // not passed to any update call before SaveChangesAsync.
        var existing = await _rows.GetAll()
            .Where(row => row.EntityKind == entityKind && row.EntityId == entityId)
            .ToListAsync();
        // Example: chunks 0 and 1 are stored, and the new chunks are 0, 1 and 2 with only 1
        // changed. The result is 1 added, 1 updated, 1 skipped and 0 removed.
        int added = 0, updated = 0, skipped = 0, removed = 0;
        foreach (var chunk in chunks)
        {
            // Chunks are matched by their number, not by their text.
            var row = existing.FirstOrDefault(candidate => candidate.Chunk == chunk.Chunk);
            if (row is null)
            {
                await _rows.InsertAsync(new AiEmbedding
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId,
                    EntityKind = entityKind,
                    EntityId = entityId,
                    Chunk = chunk.Chunk,
                    Text = chunk.Text,
                    Model = model,
                    ContentHash = chunk.ContentHash,
                    Vector = ToBytes(chunk.Vector),
                });
                added++;
            }
            else if (row.ContentHash == chunk.ContentHash && row.Model == model)
            {
                // A chunk is left alone only when both the hash and the model are unchanged. A new
                // model forces re-storing even for identical text.
                skipped++;
            }
            else
            {
                row.Text = chunk.Text;
                row.Model = model;
                row.ContentHash = chunk.ContentHash;
                row.Vector = ToBytes(chunk.Vector);
                updated++;
            }
        }
        // Chunks the record no longer has leave the index.
        foreach (var row in existing.Where(row => chunks.All(chunk => chunk.Chunk != row.Chunk)))
        {
            // Stored chunks whose number is absent from the new list are deleted, so a record that
            // shrinks from 3 chunks to 2 loses chunk 2.
            await _rows.DeleteAsync(row);
            removed++;
        }
        // One save commits all inserts, changes and deletions of the record together.
        await _unitOfWork.SaveChangesAsync();
        return new UpsertOutcome(added, updated, skipped, removed);
    }

    public async Task DeleteAsync(string entityKind, Guid entityId)
    {
        var rows = await _rows.GetAll().Where(row => row.EntityKind == entityKind && row.EntityId == entityId).ToListAsync();
        foreach (var row in rows) await _rows.DeleteAsync(row);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<IReadOnlyList<SemanticHit>> SearchAsync(float[] query, IReadOnlyCollection<string> allowedKinds, int top = 8)
    {
        // An empty query, no allowed kinds, or a non-positive top all return no hits without
        // touching the database.
        if (query.Length == 0 || allowedKinds.Count == 0 || top <= 0) return Array.Empty<SemanticHit>();
        var kinds = allowedKinds.ToList();
        // Every stored row of the allowed kinds is loaded, and all scoring happens in memory.
        var rows = await _rows.GetAll().AsNoTracking().Where(row => kinds.Contains(row.EntityKind)).ToListAsync();
        // Each record keeps only its best-scoring chunk before the overall ranking, so one record
        // never fills several of the top places.
        return rows
            .Select(row => new SemanticHit(row.EntityKind, row.EntityId, row.Text, Cosine(query, FromBytes(row.Vector))))
            .GroupBy(hit => (hit.EntityKind, hit.EntityId))
            .Select(group => group.OrderByDescending(hit => hit.Score).First())
            .OrderByDescending(hit => hit.Score)
            .Take(top)
            .ToList();
    }

    private static double Cosine(float[] a, float[] b)
    {
        // Only the common prefix of the two vectors is compared when their lengths differ.
        var length = Math.Min(a.Length, b.Length);
        double dot = 0, normA = 0, normB = 0;
        for (var i = 0; i < length; i++)
        {
            dot += a[i] * b[i];
            normA += a[i] * a[i];
            normB += b[i] * b[i];
        }
        // A zero-length or all-zero vector scores 0. Example: [1,0] against [1,1] gives 1 divided
        // by (1 × √2), about 0.707.
        return normA == 0 || normB == 0 ? 0 : dot / (Math.Sqrt(normA) * Math.Sqrt(normB));
    }

    private static byte[] ToBytes(float[] vector)
    {
        var bytes = new byte[vector.Length * sizeof(float)];
        // Each float takes 4 bytes, copied in the machine's byte order.
        Buffer.BlockCopy(vector, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    private static float[] FromBytes(byte[] bytes)
    {
        // Trailing bytes beyond a multiple of 4 are ignored.
        var vector = new float[bytes.Length / sizeof(float)];
        Buffer.BlockCopy(bytes, 0, vector, 0, vector.Length * sizeof(float));
        return vector;
    }
}
