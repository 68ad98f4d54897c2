/*
 * Derives time-based PINs from a fixed secret combined with the user id. A short-window PIN serves
 * as the authentication value. An hour-window PIN is hashed into an AES-128 key that decrypts each
 * praca's Base64 raw field into JSON credentials. The collection and single-praca methods store
 * the result in RawDescriptografado and turn any failure into a DomainValidationException.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Library.Security;
using Melnoza.BrinoTra.Infra.Library.Security.TOTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melnoza.BrinoTra.Application.Services
{
    public class PracaCriptoServices
    {
        //Vai mudar ao longo do tempo para garantir que pegamos do local certo da praça para autenticar. Valores passados em segundos
        public static int Digits = 10;
        public static int SecondsEncrypt = 20;
        public static int SecondsDecrypt = 3600;

        /// <summary>
        /// Recomputed from Base64 through UTF-8 on every read, with no caching.
        /// </summary>
        private string ChaveAutenticacao => Encoding.UTF8.GetString(Convert.FromBase64String("UGxhY2Vob2xkZXI="));
        private string ChaveDecriptografia => Encoding.UTF8.GetString(Convert.FromBase64String("UGxhY2Vob2xkZXI="));
        public readonly string _userId;

        public PracaCriptoServices(string userId)
        {
            _userId = userId;
        }

        public string GerarPINAutenticacao()
        {
            // Hashing the secret together with _userId seeds the TOTP, so the PIN differs per user
            // for the same time window.
            return TOTPHelper.GenerateNewPIN(CryptoHelper.SHA256Hex(ChaveAutenticacao + _userId), Digits, SecondsEncrypt);
        }

        public PracaSegurancaDTO DescriptografarChaveRaw(PracaDTO praca)
        {
            // SHA-256 of the PIN string gives 32 bytes; SubArray(0, 16) keeps the first 16 as the
            // AES-128 key. praca.raw must be valid Base64 holding JSON.
            byte[] key128 = CryptoHelper.SHA256(TOTPHelper.GenerateNewPIN(CryptoHelper.SHA256Hex(ChaveDecriptografia + _userId), Digits, SecondsDecrypt)).SubArray(0, 16);
            PracaSegurancaDTO pracaSeguranca = JsonConvert.DeserializeObject<PracaSegurancaDTO>(CryptoHelper.DecryptAES128(Convert.FromBase64String(praca.raw), key128));
            return pracaSeguranca;
        }

        public ICollection<PracaDTO> DescriptografarChavesPraca(ICollection<PracaDTO> pracas)
        {
            try
            {
                // Updates each praca in place and returns the same collection. If one praca fails,
                // the loop stops: earlier elements keep their new value and later ones are left
                // untouched.
                foreach (var praca in pracas)
                {
                    var desc = DescriptografarChaveRaw(praca);
                    // Only the four credential fields are copied into a new DTO rather than
                    // storing the deserialized object itself.
                    praca.RawDescriptografado = new PracaSegurancaDTO()
                    {
                        Authorization = desc.Authorization,
                        AuthToken = desc.AuthToken,
                        user = desc.user,
                        cred = desc.cred
                    };
                }
                return pracas;

            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, while callers see one
                // generic message.
                throw new DomainValidationException("Ocorreu uma falha ao acessar os serviços, tente novamente.", ex);
            }
        }

        /// <summary>
        /// Single-praca form of DescriptografarChavesPraca, with the same in-place update and error
        /// wrapping.
        /// </summary>
        public PracaDTO DescriptografarChavePraca(PracaDTO praca)
        {
            try
            {
                var desc = DescriptografarChaveRaw(praca);
                praca.RawDescriptografado = new PracaSegurancaDTO()
                {
                    Authorization = desc.Authorization,
                    AuthToken = desc.AuthToken,
                    user = desc.user,
                    cred = desc.cred
                };
                return praca;

            }
            catch (Exception ex)
            {
                throw new DomainValidationException("Ocorreu uma falha ao acessar os serviços, tente novamente.", ex);
            }
        }
    }
}
