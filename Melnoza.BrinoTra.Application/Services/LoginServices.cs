/*
 * Provides static login helpers. One caches the authenticated user and picks card templates into
 * GlobalResources.Current. One asks through a dialog whether to store the password in
 * SecureStorage. One releases that stored password only after a biometric check passes. The last
 * two share the storage key "passwordSigo", so a password must be saved before the biometric login
 * can return one. Failures are written to the console and never thrown.
 */
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Services
{
    public static class LoginServices
    {
        public static async Task CachearUsuario(UsuarioAutenticadoDTO usuarioAutenticado, UsuarioDTO dadosUsuario)
        {
            // Usuario must be assigned first because the template lookups below read
            // GlobalResources.Current.Usuario. A null usuarioAutenticado makes the next line throw
            // a NullReferenceException.
            GlobalResources.Current.Usuario = usuarioAutenticado;
            GlobalResources.Current.DadosUsuario = dadosUsuario;
            // templates?. yields null when the list is null, and FirstOrDefault yields null when
            // no code matches. Both sides are lower-cased, so "MPLogoCartao" matches
            // "mplogocartao". Every template's codigo must be non-null.
            GlobalResources.Current.TemplateCartao = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.MPLogoCartao.Codigo.ToLower()));
            GlobalResources.Current.TemplateInfoCharge = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateInfoCharge.Codigo.ToLower()));
            GlobalResources.Current.TemplateTicket = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateTicket.Codigo.ToLower()));
            GlobalResources.Current.TemplateInfoFotoRecadastramento = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateInfoFotoRecadastramento.Codigo.ToLower()));
            GlobalResources.Current.TemplateImgCardOrientation = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateImgCardOrientation.Codigo.ToLower()));
        }

        public static async Task<bool> AskToSavePasswordWithBiometricsAsync(string password)
        {
            // Needs Application.Current.MainPage to be set. DisplayAlert returns true only for the
            // "Sim" button.
            bool result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Salvar Senha", "Deseja salvar sua senha usando autenticação biométrica?", "Sim", "Não");

            if (result)
            {
                try
                {
                    // Any storage failure is logged and swallowed, so the method still returns
                    // true.
                    await SecureStorage.SetAsync("passwordSigo", password);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Erro ao salvar a senha: {ex.Message}");
                }
            }
            // Returns the user's answer, not whether the save succeeded.
            return result;
        }

        public static async Task<string> AuthenticateUserWithBiometricsAsync()
        {
            string password = null;
            try
            {
                // AllowAlternativeAuthentication lets the device fall back to its non-biometric
                // unlock method when the user chooses it.
                var request = new AuthenticationRequestConfiguration("SI.GO", "Acesse o aplicativo com sua biometria.")
                {
                    AllowAlternativeAuthentication = true
                };

                var authenticated = await CrossFingerprint.Current.AuthenticateAsync(request);

                if (authenticated.Authenticated)
                {
                    try
                    {
                        System.Console.WriteLine("Biometria Autenticada");
                        // Runs only after a successful check. It reads the key written by
                        // AskToSavePasswordWithBiometricsAsync and returns null if nothing was
                        // stored.
                        password = await SecureStorage.GetAsync("passwordSigo");
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine($"Erro ao salvar a senha: {ex.Message}");
                    }
                }
                else
                {
                    System.Console.WriteLine("Biometria não autenticada");
                }

                // Returns null when authentication is denied, when no password is stored, when the
                // read fails, or when the prompt itself throws.
                return password;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erro na autenticação biométrica: {ex.Message}");
                return password;
            }
        }
    }
}
