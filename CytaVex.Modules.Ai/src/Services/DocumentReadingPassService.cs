/*
 * Runs one pass over attachments with no recorded read: it loads up to sixty of the oldest,
 * fetches each one's stored bytes, lets the reader check them, and reads at most the budgeted
 * number. Each outcome goes through WriteAsync, which stamps AiReadAt so the file leaves the
 * waiting set. Files whose bytes fail to load are left untouched and come back on a later pass. A
 * process-wide semaphore lets one pass run at a time, and a retryable reader failure ends the pass
 * early.
 */
using CytaVex.Ai;
using CytaVex.Domain;
using CytaVex.Files;
using Microsoft.EntityFrameworkCore;
using File = CytaVex.Files.File;
using IUnitOfWork = CytaVex.Domain.IUnitOfWork;

namespace CytaVex.Modules.Ai.Services;

/// Lit les pièces jointes en attente, une à la fois dans l'ordre de création, jusqu'à la borne.
/// Chaque lecture est enregistrée telle quelle ou perdue avec son motif.
/// Une seule tournée à la fois — une lecture longue ne se lance pas deux fois.
public partial class DocumentReadingPassService : IDocumentReadingPass
{
	/// <summary>
	/// Upper bound on files loaded per pass; the budget separately limits how many of them are
	/// actually read.
	/// </summary>
	private const int TriageSize = 60;

	/// <summary>
	/// Static, so it is shared by every instance of the service in the process.
	/// </summary>
	private static readonly SemaphoreSlim OneTurn = new(1, 1);

	private readonly IRepository<File, Guid> _files;
	private readonly IUnitOfWork _unitOfWork;
	private readonly IDocumentReader _reader;
	private readonly IFilesService _bytes;

	public DocumentReadingPassService(IRepository<File, Guid> files, IUnitOfWork unitOfWork, IDocumentReader reader, IFilesService bytes)
	{
		_files = files;
		_unitOfWork = unitOfWork;
		_reader = reader;
		_bytes = bytes;
	}

	public async Task<DocumentReadingOutcome> RunAsync(int budget, CancellationToken cancellationToken = default)
	{
		if (budget <= 0)
		{
			return new DocumentReadingOutcome(0, 0, 0, 0, 0, null);
		}

		// A zero timeout makes a second caller return at once with a message instead of waiting
		// for the running pass.
		if (!await OneTurn.WaitAsync(TimeSpan.Zero, cancellationToken))
		{
			return new DocumentReadingOutcome(0, 0, 0, 0, 0, "une lecture est déjà en cours");
		}

		try
		{
			return await RunLockedAsync(budget, cancellationToken);
		}
		finally
		{
			OneTurn.Release();
		}
	}

	/// <summary>The attachments not read yet: no read recorded, neither done nor given up.</summary>
	private IQueryable<File> Waiting() => _files.GetAll().Where(file => file.AiReadAt == null);

	private async Task<DocumentReadingOutcome> RunLockedAsync(int budget, CancellationToken cancellationToken)
	{
		IQueryable<File> waiting = Waiting();
		int total = await waiting.CountAsync(cancellationToken);
		if (total == 0)
		{
			return new DocumentReadingOutcome(0, 0, 0, 0, 0, null);
		}

		var batch = await waiting.OrderBy(file => file.CreationTime)
			.Select(file => new { file.Id, file.Name, file.ContentType, file.DocumentType })
			.Take(TriageSize)
			.ToListAsync(cancellationToken);

		int read = 0;
		int skipped = 0;
		int distorted = 0;
		int pending = 0;
		int failed = 0;
		foreach (var entry in batch)
		{
			cancellationToken.ThrowIfCancellationRequested();
			StoredBytes stored = await _bytes.ReadBytesAsync(entry.Id);
			if (!stored.IsAvailable)
			{
				if (stored.State == StoredBytesState.Empty)
				{
					await SettleAsync(entry.Id, "aucun contenu enregistré pour ce document");
					skipped++;
				}
				else
				{
					// Bytes that failed to load for a reason other than being empty are counted
					// but not written, so the file stays waiting.
					failed++;
				}

				continue;
			}

			byte[] content = stored.Content!;
			DocumentReadingCheck check = _reader.Check(content, entry.ContentType, entry.DocumentType);
			if (check.Need != DocumentReadingNeed.ReadableForm)
			{
				await SettleAsync(entry.Id, check.Reason!);
				skipped++;
				continue;
			}

			// Once the budget is spent, later files are still checked and settled when unreadable,
			// but none is read; pending counts read attempts, not successes.
			if (pending >= budget)
			{
				continue;
			}

			pending++;

			DocumentReading reading = await _reader.ReadAsync(content, entry.ContentType, entry.Name, entry.DocumentType, cancellationToken);
			// The pass stops without writing this file, so it and all later files stay waiting.
			if (reading.Retryable)
			{
				return new DocumentReadingOutcome(Read: read, Settled: skipped + distorted, Failed: failed,
					Remaining: Math.Max(0, total - read - skipped - distorted), Unreachable: 1, Unavailable: reading.Failure!);
			}

			if (reading.Succeeded)
			{
				await StoreAsync(entry.Id, reading);
				read++;
			}
			else
			{
				await SettleAsync(entry.Id, reading.Failure!);
				distorted++;
			}
		}

		// Remaining is the waiting count minus everything written, e.g. 100 waiting, 3 read, 2
		// skipped, 1 distorted gives 94; failed files stay in it.
		return new DocumentReadingOutcome(Read: read, Settled: skipped + distorted, Failed: failed,
			Remaining: Math.Max(0, total - read - skipped - distorted), Unavailable: null);
	}

	private Task StoreAsync(Guid id, DocumentReading reading) => WriteAsync(id, file =>
	{
		file.AiReadText = reading.Text;
		file.AiReadSummary = reading.Summary;
		file.AiReadModel = reading.Model;
		file.AiReadFailure = null;
	});

	private Task SettleAsync(Guid id, string reason) => WriteAsync(id, file =>
	{
		file.AiReadText = null;
		file.AiReadSummary = null;
		file.AiReadModel = null;
		file.AiReadFailure = reason;
	});

	private async Task WriteAsync(Guid id, Action<File> apply)
	{
		File? file = await _files.FirstOrDefaultAsync(row => row.Id == id);
		if (file == null)
		{
			return;
		}

		apply(file);
		// Setting AiReadAt removes the file from Waiting; each file is saved separately, so
		// earlier results persist if a later one fails.
		file.AiReadAt = DateTime.Now;
		await _files.UpdateAsync(file);
		await _unitOfWork.SaveChangesAsync();
	}
}
