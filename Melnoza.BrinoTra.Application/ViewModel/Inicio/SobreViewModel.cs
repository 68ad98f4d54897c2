/*
 * Supplies the text of the About screen. The constructor sets the title, starts a background
 * resolution of the navigation service, and builds a fixed multi-line description that it assigns
 * to Sobre for binding.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Application.IoC;
using Autofac;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class SobreViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        private string _sobre;

        public string Sobre
        {
            get => _sobre;
            set
            {
                // string.Equals compares ordinally, so only a text that differs character by
                // character raises PropertyChanged.
                if (string.Equals(_sobre, value))
                    return;

                _sobre = value;
                OnPropertyChanged(nameof(Sobre));
            }
        }

        public SobreViewModel() : base()
        {
            Title = "Sobre";

            // The navigation service is resolved on a thread-pool task that the constructor does
            // not wait for.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });

            // Each AppendLine adds the platform newline. The lines that append string.Empty
            // produce blank lines, which separate the paragraphs on screen.
            var texto = new StringBuilder();
            texto.AppendLine("O SI.GO é um app para usuários de transporte público.");
            texto.AppendLine("Criado para trazer agilidade e conforto na utilização de alguns serviços.");
            texto.AppendLine(string.Empty);
            texto.AppendLine("No SI.GO o usuário pode:");
            texto.AppendLine("* Gerar tickets avulsos para pagar a tarifa no validador usando o celular (QR Code ou NFC)");
            texto.AppendLine("* Comprar crédito para recarga de cartões de transporte");
            texto.AppendLine("* Fazer o cadastro ou recadastramento (usuários de benefício)");
            texto.AppendLine(string.Empty);
            texto.AppendLine("Atenção, nem todas as funcionalidades estão habilitadas para todas as cidades.");
            texto.AppendLine(string.Empty);
            texto.AppendLine("Para se informar sobre quais as funções estão disponíveis na sua cidade, procure o operador do sistema de transporte.");

            Sobre = texto.ToString();
        }
    }
}
