/*
 * Creates, lists and renames cashier names, rejecting any name that matches a stored one when case
 * is ignored. The service inherits ABP's generic async CRUD over CashierName, using the entity
 * itself as its DTO, and adds methods that return CashierNameDto. Create and rename each load
 * every stored name into memory and compare there. On a clash they throw AlreadyExistsException;
 * otherwise they write through the repository and map the saved entity.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.EntityFrameworkCore.Repositories;
using cytaVex.Cashiers.Dtos;
using cytaVex.Common.Dtos;
using cytaVex.Common.Enums;
using cytaVex.Enums;
using cytaVex.Exceptions;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;

namespace cytaVex.Cashiers
{
    public interface ICashierNameAppService : IAsyncCrudAppService<CashierName, Guid, PagedCashierResultRequestDto>
    {
        Task<List<CashierNameDto>> GetAllCashierNameDto();
        Task<CashierNameDto> CreateAsync(string name);
        Task<CashierNameDto> UpdateAsync(Guid id, string currentName, string newName);
    }
    public class CashierNameAppService : AsyncCrudAppService<CashierName, CashierName, Guid, PagedCashierResultRequestDto>, ICashierNameAppService
    {
        public CashierNameAppService(IRepository<CashierName, Guid> repository) : base(repository)
        {
        }

        public async Task<List<CashierNameDto>> GetAllCashierNameDto()
        {
            // The rows are loaded untracked and the whole list is mapped, so an empty table yields
            // an empty list.
            var allNames = await Repository.GetAll().AsNoTracking().ToListAsync();

            return ObjectMapper.Map<List<CashierNameDto>>(allNames);
        }
        public async Task<CashierNameDto> CreateAsync(string name)
        {
            // The comparison runs in memory with OrdinalIgnoreCase, so "Main" clashes with a
            // stored "MAIN". Every row's name is read on each call.
            var names = await Repository.GetAll().AsNoTracking().Select(p => p.Name).ToListAsync();

            // checking name already existed
            if (names.Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new AlreadyExistsException();
            }

            // The id is made here with Guid.NewGuid rather than left to the store.
            var outTag = await Repository.InsertAsync(new CashierName { Id = Guid.NewGuid(), Name = name });

            return ObjectMapper.Map<CashierNameDto>(outTag);
        }


        public async Task<CashierNameDto> UpdateAsync(Guid id, string currentName, string newName)
        {
            var names = await Repository.GetAll().AsNoTracking().Select(p => p.Name).ToListAsync();
            // checking if name already existed
            if (names.Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName)
            {
                throw new AlreadyExistsException();
            }
            // Loads the stored row and changes only its name, so any other column on the
            // stored row keeps its value.
            var entity = await Repository.GetAsync(id);
            entity.Name = newName;
            var outTag = await Repository.UpdateAsync(entity);

            return ObjectMapper.Map<CashierNameDto>(outTag);
        }
    }
}
