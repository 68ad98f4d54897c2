/*
 * Minimal navigation view model: the constructor resolves the navigation service from the IoC
 * container and sets the menu icon, and it exposes one bindable integer, Valor.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;

namespace Melnoza.BrinoTra.Application.ViewModel
{
    public class MainViewModel : NavigationViewModel
    {
        int valor;
        public int Valor
        {
            get => valor;
            set
            {
                // Notification is raised only when the value actually changes.
                if (valor == value)
                    return;
                valor = value;
                OnPropertyChanged("Valor");
            }
        }

        public MainViewModel()
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();

            Icon = "ic_menu.png";
        }
    }
}
