/*
 * Runs insert, update and delete on the card repository, then reads back through a new repository
 * instance to check that the changes were kept.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.LocalStorage.Repository;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Data
{
    public class CartoesRepositoryTests
    {
        [Fact]
        public async Task InsertUpdateAndDeleteAreKeptInTheSettings()
        {
            var repository = new CartoesRepository();
            // Stored cards are cleared first, since they outlive a single repository instance and
            // earlier runs would leave extra entries for u1.
            await repository.DeleteAllAsync();
            var cartao = new CartaoDTO { Id = Guid.NewGuid(), NumeroSerieCartao = "123456", Nome = "Meu cartão", UsuarioId = "u1" };
            var outro = new CartaoDTO { Id = Guid.NewGuid(), NumeroSerieCartao = "999", UsuarioId = "u1" };

            await repository.InsertAsync(cartao);
            await repository.InsertAsync(outro);
            cartao.Nome = "Trabalho";
            await repository.UpdateAsync(cartao);
            await repository.DeleteAsync(outro);

            // After the second card is deleted, only the renamed one should remain for u1, with
            // its serial number unchanged.
            var stored = Assert.Single(await new CartoesRepository().FindAsync(c => c.UsuarioId == "u1"));
            Assert.Equal(cartao.Id, stored.Id);
            Assert.Equal("Trabalho", stored.Nome);
            Assert.Equal("123456", stored.NumeroSerieCartao);
        }
    }
}
