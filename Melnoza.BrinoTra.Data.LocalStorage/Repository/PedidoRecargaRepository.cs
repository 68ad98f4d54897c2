/*
 * Stores PedidoDTO records as one JSON array string, read through AppSettings.GetPedidosRecargas
 * and written through SetPedidosRecargas. Every write method first loads the whole array through
 * FindAllAsync, changes the list in memory and serializes the full list back. Records are matched
 * by PedidoId.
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
	public class PedidoRecargaRepository : BaseRepositoryAsync<PedidoDTO>, IPedidoRecargaRepository
	{
		public override async Task<IEnumerable<PedidoDTO>> FindAllAsync()
		{
			try
			{
				return await Task.Run(async () =>
				{
					var ret = JsonConvert.DeserializeObject<IEnumerable<PedidoDTO>>(await AppSettings.GetPedidosRecargas());
					// A null deserialization result becomes an empty list, so the write methods
					// can always call ToList on it.
					if (ret == null)
						ret = new List<PedidoDTO>();

					return ret;
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task<IEnumerable<PedidoDTO>> FindAsync(Func<PedidoDTO, bool> predicate)
		{
			try
			{
				return await Task.Run(async () =>
				{
					// Filters in memory over the full set, and ToList materializes the result
					// before the task completes.
					return (await FindAllAsync()).Where(predicate).ToList();
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task InsertAsync(PedidoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var LiList = (await FindAllAsync()).ToList();
					// Existing PedidoId values are not checked, so inserting the same order twice
					// stores two entries.
					LiList.Add(entity);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetPedidosRecargas(Json);
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task UpdateAsync(PedidoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var lis = await FindAllAsync();
					var ObjToRemove = lis?.Where(p => p.PedidoId == entity.PedidoId)?.FirstOrDefault();
					var LiList = lis.ToList();
					// With no match, ObjToRemove is null, Remove does nothing and the entity is
					// still appended, so this acts as an insert; a matched entry ends up at the
					// end of the list.
					LiList.Remove(ObjToRemove);
					LiList.Add(entity);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetPedidosRecargas(Json);
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public override async Task DeleteAsync(PedidoDTO entity)
		{
			try
			{
				await Task.Run(async () =>
				{
					var lis = await FindAllAsync();
					var ObjToRemove = lis.Where(p => p.PedidoId == entity.PedidoId).FirstOrDefault();

					var LiList = lis.ToList();
					// With no match nothing is removed, but the unchanged list is still written
					// back.
					LiList.Remove(ObjToRemove);

					var Json = JsonConvert.SerializeObject(LiList);
					await AppSettings.SetPedidosRecargas(Json);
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
					await AppSettings.SetPedidosRecargas(JsonConvert.SerializeObject(new List<PedidoDTO>()));
				});
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
