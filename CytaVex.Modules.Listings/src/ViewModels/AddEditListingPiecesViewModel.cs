/*
 * Manages the editable list of pieces for a listing being added or edited, holding a
 * back-reference to the parent listing view model and sharing its ListingDto. In edit mode the
 * constructor fills Pieces from the parent's existing pieces and remembers them, so
 * RemoveDeletedPieces can later delete through the service every remembered piece whose Id no
 * longer appears among the models. The other public methods pass piece data, saved Ids and
 * pictures between the models and the caller's save flow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

public class AddEditListingPiecesViewModel : ViewModelBase, IListingPieceAdderViewModel
{
    private readonly IListingPieceService _listingPieceService;
    private AddEditListingViewModel _parentVm;
    
    public ListingDto ListingDto { get; set; }
    private List<ListingPieceDto> _existingPieces = new List<ListingPieceDto>();

    public AddEditListingPiecesViewModel(IListingPieceService listingPieceService, AddEditListingViewModel parentVm)
    {
        _listingPieceService = listingPieceService;
        _parentVm = parentVm;
        ListingDto = _parentVm.ListingDto;
        Pieces = new ObservableCollection<ListingPieceModel>();

        if (_parentVm.IsEditing)
        {
            SetValuesForEdit();

        }
        
    }

    private void SetValuesForEdit()
    {
        // This list is what RemoveDeletedPieces compares the current models against.
        _existingPieces = _parentVm.ListingDto?.Pieces ?? new List<ListingPieceDto>();
        foreach (var pieceDto in _parentVm.ListingDto?.Pieces ?? new List<ListingPieceDto>())
        {
            Pieces.Add(ApplicationServiceProvider.CreateInstance<ListingPieceModel>(this, pieceDto));
        }
    }

    [Reactive]
    public ObservableCollection<ListingPieceModel> Pieces { get; set; }
    
    [Reactive]
    public int SelectedPieceIndex { get; set; }

    /// <summary>
    /// The getter builds a new command on each access.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddPieceCommand { get => ReactiveCommand.Create(() =>
    {
        var newPieceNumber = "1";
        
        // Scans backwards and uses the last name of the form "Piece N", so "Piece 1", "Piece 3",
        // "Extra" yields "Piece 4". With no such name the result is "Piece 1".
        for (int i = Pieces.Count - 1; i >= 0; i--)
        {
            var pieceName = Pieces[i].Name;
            if (pieceName.StartsWith("Piece ", StringComparison.OrdinalIgnoreCase) && 
                int.TryParse(pieceName.Substring(6), out int number))
            {
                newPieceNumber = (number + 1).ToString();
                break;
            }
        }
        
        Pieces.Add(ApplicationServiceProvider.CreateInstance<ListingPieceModel>(this, $"Piece {newPieceNumber}"));
        SelectedPieceIndex = Pieces.Count - 1;
    }); }
    
    public ReactiveCommand<ListingPieceModel, Unit> RemovePieceCommand { get => ReactiveCommand.CreateFromTask<ListingPieceModel>(async piece => await RemovePiece(piece)); }

    public async Task RemovePiece(ListingPieceModel piece)
    {
        if (Pieces.Count < 1)
        {
            return;
        }

        // When the selected piece is removed, selection moves to the previous index, or to 0 for
        // the first piece; removing selected index 2 selects 1.
        if (SelectedPieceIndex == Pieces.IndexOf(piece))
        {
            SelectedPieceIndex = Pieces.IndexOf(piece) - 1 >= 0 ? Pieces.IndexOf(piece) - 1 : 0;
        }
        Pieces.Remove(piece);
    }
    
    public List<ListingPieceDto> GetListingPieceDtos()
    {
        return Pieces.Select(piece => piece.GetDto()).ToList();
    }

    public void SetListingPieceDtos(List<ListingPieceDto> pieceDtos)
    {
        // Ids are copied by position up to the shorter list, so pieceDtos must be in the same
        // order GetListingPieceDtos returned.
        for (int i = 0; i < Pieces.Count && i < pieceDtos.Count; i++)
        {
            Pieces[i].SetId(pieceDtos[i].Id);
        }
    }
    
    public async Task SaveListingPiecesPictures()
    {
        foreach (var piece in Pieces)
        {
            // Pieces are saved one at a time, in list order.
            await piece.SaveAllPicturesOnAdd();
        }
    }
    
    public async Task RemoveDeletedPieces()
    {
        // Pieces added in this session match no remembered Id, so only remembered pieces can be
        // deleted.
        var deletedPieces = _existingPieces
            .Where(ep => Pieces.All(p => p.ListingPieceDto.Id != ep.Id))
            .ToList();
    
        foreach (var deletedPiece in deletedPieces)
        {
            await _listingPieceService.DeleteAsync(deletedPiece.Id);
        }
        // Refreshes the snapshot from the parent after the deletions.
        _existingPieces = _parentVm.ListingDto?.Pieces ?? new List<ListingPieceDto>();
    }
}
