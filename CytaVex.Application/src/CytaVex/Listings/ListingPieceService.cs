/*
 * Extends the generic CRUD service for listing pieces with reads and edits of each piece's picture
 * gallery. Reads either load one piece with its pictures or project all pieces of a listing,
 * oldest first, into card or per-piece picture DTOs. Edits load the piece with its pictures,
 * change that collection, then call UpdateAsync and SaveChangesAsync in that order.
 */
using CytaVex.Domain;
using CytaVex.Listings.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

public class ListingPieceService(IRepository<ListingPiece, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
	: CrudAppServiceBase<ListingPiece, ListingPieceDto, Guid >(repository, unitOfWork, currentUser, currentCompany), IListingPieceService
{
	public async Task<List<Files.File>> GetPicturesAsync(Guid listingPieceId)
	{
		ListingPiece? listingPiece = await Repository.GetAll()
			.Include(a => a.Pictures)
			.FirstOrDefaultAsync(a => a.Id == listingPieceId);

		if (listingPiece == null) throw new Exception("Listing Piece not found");

		// A piece found with a null Pictures collection yields an empty list rather than null.
		return listingPiece.Pictures ?? [];
	}

	/// <summary>
	/// Thumbnail is the Content of the earliest-created picture, or null for a piece with no
	/// pictures, while PictureCount counts them all.
	/// </summary>
	public async Task<List<ListingPieceCardDto>> GetCardsAsync(Guid listingId)
	{
		return await Repository.GetAll()
			.Where(piece => piece.ListingId == listingId)
			.OrderBy(piece => piece.CreationTime)
			.Select(piece => new ListingPieceCardDto
			{
				Id = piece.Id,
				Name = piece.Name,
				Type = piece.Type,
				Size = piece.Size,
				PictureCount = piece.Pictures.Count,
				Thumbnail = piece.Pictures
					.OrderBy(picture => picture.CreationTime)
					.Select(picture => picture.Content)
					.FirstOrDefault()
			})
			.ToListAsync();
	}

	/// <summary>
	/// Returns one entry per piece of the listing, including pieces with no pictures, each with its
	/// pictures oldest first.
	/// </summary>
	public async Task<List<ListingPiecePicturesDto>> GetPicturesByPieceAsync(Guid listingId)
	{
		return await Repository.GetAll()
			.Where(piece => piece.ListingId == listingId)
			.OrderBy(piece => piece.CreationTime)
			.Select(piece => new ListingPiecePicturesDto
			{
				PieceId = piece.Id,
				PieceName = piece.Name,
				Pictures = piece.Pictures.OrderBy(picture => picture.CreationTime).ToList()
			})
			.ToListAsync();
	}

	public async Task AddPicturesInBulkToGalleryAsync(Guid listingPieceId, List<Files.File> files)
	{
		ListingPiece? listingPiece = await Repository.GetAll()
			.Include(a => a.Pictures)
			.FirstOrDefaultAsync(a => a.Id == listingPieceId);

		if (listingPiece == null) throw new Exception("Listing Piece not found");

		// Include loaded the stored pictures, so the new files join that list; the null guard
		// gives AddRange a list to append to.
		listingPiece.Pictures ??= [];
		listingPiece.Pictures.AddRange(files);
		await Repository.UpdateAsync(listingPiece);
		await UnitOfWork.SaveChangesAsync();
	}

	public async Task AddPictureInGalleryAsync(Guid listingPieceId, Files.File file)
	{
		ListingPiece? listingPiece = await Repository.GetAll()
			.Include(a => a.Pictures)
			.FirstOrDefaultAsync(a => a.Id == listingPieceId);

		if (listingPiece == null) throw new Exception("Listing Piece not found");

		listingPiece.Pictures ??= [];
		listingPiece.Pictures.Add(file);
		await Repository.UpdateAsync(listingPiece);
		await UnitOfWork.SaveChangesAsync();
	}

	public async Task RemovePictureFromGalleryAsync(Guid listingPieceId, Guid fileId)
	{
		ListingPiece? listingPiece = await Repository.GetAll()
			.Include(a => a.Pictures)
			.FirstOrDefaultAsync(a => a.Id == listingPieceId);

		// Unlike the add methods, a missing piece or a file absent from its gallery is not an
		// error: the method returns without saving.
		Files.File? file = listingPiece?.Pictures?.FirstOrDefault(f => f.Id == fileId);
		if (file == null) return;
		// A non-null file can only come from a non-null piece and collection, so the
		// null-forgiving operators hold here.
		listingPiece!.Pictures!.Remove(file);
		await Repository.UpdateAsync(listingPiece);
		await UnitOfWork.SaveChangesAsync();
	}
}
