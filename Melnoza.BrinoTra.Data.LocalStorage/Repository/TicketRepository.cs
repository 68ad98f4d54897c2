/*
 * Stores TicketGeradoDTO records as one JSON array string, read through AppSettings.GetTickets and
 * written through SetTickets. Each write method loads the whole array through FindAllAsync, edits
 * the list in memory and serializes all of it back. Records are matched by their id property.
 */
using Melnoza.BrinoTra.Data.LocalStorage;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.LocalStorage.Repository
{
	public class TicketRepository : BaseRepositoryAsync<TicketGeradoDTO>, ITicketRepository
	{
		public override async Task<IEnumerable<TicketGeradoDTO>> FindAllAsync()
		{
			try
			{
				return await Task.Run(async () =>
				{
					var ret = JsonConvert.DeserializeObject<IEnumerable<TicketGeradoDTO>>(await AppSettings.GetTickets());
					// A null deserialization result is replaced by an empty list, so callers never
					// get null back.
					if (ret == null)
						ret = new List<TicketGeradoDTO>();

					return ret;
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task<IEnumerable<TicketGeradoDTO>> FindAsync(Func<TicketGeradoDTO, bool> predicate)
		{
			try
			{
				return await Task.Run(async () =>
				{
					// Loads every ticket and applies the predicate in memory; ToList copies the
					// matches into a new list.
					return (await FindAllAsync()).Where(predicate).ToList();
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task InsertAsync(TicketGeradoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var LiList = (await FindAllAsync()).ToList();
					// The entity is appended without looking for an existing id, so duplicates are
					// possible.
					LiList.Add(entity);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetTickets(Json);
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task UpdateAsync(TicketGeradoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var lis = await FindAllAsync();
					var ObjToRemove = lis?.Where(c => c.id == entity.id)?.FirstOrDefault();
					var LiList = lis.ToList();
					// Only the first entry with the same id is removed; when none exists,
					// Remove(null) has no effect and the entity is simply added, moving it to the
					// end.
					LiList.Remove(ObjToRemove);
					LiList.Add(entity);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetTickets(Json);
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task DeleteAsync(TicketGeradoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var lis = await FindAllAsync();
					var ObjToRemove = lis.Where(p => p.id == entity.id).FirstOrDefault();

					var LiList = lis.ToList();
					// A missing id leaves the list unchanged, though it is still serialized and
					// saved.
					LiList.Remove(ObjToRemove);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetTickets(Json);
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task DeleteAllAsync()
		{
			try
			{
				await Task.Run(async () =>
				{
					await FindAllAsync();
					// Replaces the stored array with a serialized empty list.
					await AppSettings.SetTickets(JsonConvert.SerializeObject(new List<TicketGeradoDTO>()));
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
