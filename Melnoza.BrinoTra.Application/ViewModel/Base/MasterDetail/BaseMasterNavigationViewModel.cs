/*
 * Builds the master side of a master-detail navigation. It keeps a list of menu entries, each tied
 * to a view model type, and exposes a command that turns a selected entry into a new view model
 * shown as the detail page. The constructor resolves the navigation service from the IoC container
 * and creates the empty list. Both public members check that these two exist before use. Entries
 * are registered with AddMasterPageItem<T>, and NavigateCommand later reads T back from the
 * selected entry's runtime type to create the instance.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.Model;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Base.MasterDetail
{
    public class BaseMasterNavigationViewModel : NavigationViewModel, INotifyPropertyChanged
    {

        public List<IMasterListItem<NavigationViewModel>> AvailablePages
        {
            get => availablePagesField;
            private set
            {
                if (object.Equals(availablePagesField, value))
                {
                    return;
                }
                availablePagesField = value;
                // Also raises a change for NavigateCommand, so bindings re-read the command
                // whenever the list is replaced. Adding to the existing list does not pass through
                // this setter and raises nothing.
                OnPropertyChanged(nameof(NavigateCommand));
                OnPropertyChanged(nameof(AvailablePages));
            }
        }
        private List<IMasterListItem<NavigationViewModel>> availablePagesField;
        
        private ICommand _navCommand;
        
        public BaseMasterNavigationViewModel()
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            AvailablePages = new List<IMasterListItem<NavigationViewModel>>();
            Title = "Master navigation";
        }

        public virtual ICommand NavigateCommand
        {
            get
            {
                if (!WasMasterNavigationServiceInitialized())
                {
                    ThrowConstructorWasNotCalledException();
                }

                if (_navCommand == null)
                {
                    // Created on the first read and cached, so every later read returns the same
                    // command instance.
                    _navCommand = new Command<object>(async (selectedItem) =>
                    {
                        Type viewModelType = null;

                        // Anything that is not a list entry, or an entry whose Enabled is not
                        // true, is ignored without any feedback.
                        if (selectedItem is IMasterListItem<NavigationViewModel> item && item.Enabled == true)
                        {
                            // For an entry built as MasterListItem<T> this yields T.
                            // Activator.CreateInstance needs a public parameterless constructor on
                            // that type and throws MissingMethodException otherwise.
                            viewModelType = item.GetType().GenericTypeArguments[0];
                            var viewModel = Activator.CreateInstance(viewModelType) as NavigationViewModel;
                            // The page switch is posted to the main thread, where Xamarin.Forms
                            // expects page changes to happen.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                NavigationService.SwitchDetailPage(viewModel);
                            });
                        }
                    });
                }

                return _navCommand;
            }
        }

        public void AddMasterPageItem<T>(string dispplayName, string iconName, bool enabled = true) where T : NavigationViewModel
        {
            if (!WasMasterNavigationServiceInitialized())
            {
                ThrowConstructorWasNotCalledException();
            }

            AvailablePages.Add(new MasterListItem<T>(dispplayName, iconName, enabled));
        }

        private bool WasMasterNavigationServiceInitialized()
        {
            // Both values are set in the constructor. Null in either one makes NavigateCommand and
            // AddMasterPageItem throw InvalidOperationException.
            return AvailablePages != null && NavigationService != null;
        }

        private void ThrowConstructorWasNotCalledException()
        {
            throw new InvalidOperationException("It is necessary to call the base constructor to initialize the master navigation");
        }
    }
}
