/*
 * Builds the Autofac container that wires the app together. CreateContainer makes a fresh
 * ContainerBuilder, lets RegisterDependencies add the mappings, and then builds it. Navigation,
 * the database context, repositories, REST clients and domain services are each registered against
 * their interface as single instances, while the one view model is registered under its own type.
 * Autofac fills constructor parameters from these same registrations, so any dependency a
 * registered type needs must also be registered here, or resolving that type fails.
 */
using Autofac;
using Melnoza.BrinoTra.Domain.Services;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Localidade;
using Melnoza.BrinoTra.Data.DB.UoW;
using Melnoza.BrinoTra.Data.LocalStorage.Repository;
using Melnoza.BrinoTra.Data.Web.RestServices;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;

namespace Melnoza.BrinoTra.Application.IoC
{
    public class IoCSetup
    {
        /// <summary>
        /// Each call creates a new builder and so returns an independent container. Singletons are
        /// not shared between two containers built this way.
        /// </summary>
        public IContainer CreateContainer()
        {
            var cb = new ContainerBuilder();
            RegisterDependencies(cb);
            return cb.Build();
        }

        /// <summary>
        /// This method is virtual, so a subclass can add or replace mappings. By default Autofac
        /// uses the last registration of a service, so an override that calls the base first and
        /// then registers the same interface replaces that mapping.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder cb)
        {

            // SingleInstance gives one object per container, created on the first resolve and
            // shared by every consumer. Any state these types keep is therefore shared across the
            // whole app.
            cb.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            cb.RegisterType<RegisterNavigationServiceViews>().As<IRegisterNavigationServiceViews>().SingleInstance();

            #region LocalStorage

            // Every component that depends on IDBContext receives the same DBContext object.
            cb.RegisterType<DBContext>().As<IDBContext>().SingleInstance();

            #endregion

            #region Repositories

            cb.RegisterType<CartoesRepository>().As<ICartoesRepository>().SingleInstance();
            cb.RegisterType<LinhasFavoritasRepository>().As<ILinhasFavoritasRepository>().SingleInstance();
            cb.RegisterType<PedidoRecargaRepository>().As<IPedidoRecargaRepository>().SingleInstance();
            cb.RegisterType<AppCacheRepository>().As<IAppCacheRepository>().SingleInstance();
            cb.RegisterType<TicketRepository>().As<ITicketRepository>().SingleInstance();

            #endregion

            #region RESTServices

            cb.RegisterType<CartaoRestService>().As<ICartaoRestService>().SingleInstance();
            cb.RegisterType<RecargaRestService>().As<IRecargaRestServices>().SingleInstance();
            cb.RegisterType<PagamentoRestService>().As<IPagamentoRestService>().SingleInstance();
            cb.RegisterType<TicketRestService>().As<ITicketRestService>().SingleInstance();
            cb.RegisterType<UsuarioRestService>().As<IUsuarioRestService>().SingleInstance();
            cb.RegisterType<PracaRestService>().As<IPracaRestService>().SingleInstance();
            cb.RegisterType<FacebookRestService>().As<IFacebookRestService>().SingleInstance();
            cb.RegisterType<GoogleRestService>().As<IGoogleRestService>().SingleInstance();
            cb.RegisterType<EnderecoRestService>().As<IEnderecoRestService>().SingleInstance();
            cb.RegisterType<TaxaRestService>().As<ITaxaRestService>().SingleInstance();
            cb.RegisterType<RecadastramentoRestService>().As<IRecadastramentoRestService>().SingleInstance();
            cb.RegisterType<CadastrosOperacionaisRestService>().As<ICadastrosOperacionaisRestService>().SingleInstance();            

            #endregion

            #region Services

            cb.RegisterType<RecargaServices>().As<IRecargaServices>().SingleInstance();
            cb.RegisterType<PagamentoServices>().As<IPagamentoServices>().SingleInstance();
            cb.RegisterType<CartaoServices>().As<ICartaoServices>().SingleInstance();
            cb.RegisterType<TicketServices>().As<ITicketServices>().SingleInstance();
            cb.RegisterType<UsuarioServices>().As<IUsuarioServices>().SingleInstance();
            cb.RegisterType<PracaServices>().As<IPracaServices>().SingleInstance();
            cb.RegisterType<EnderecoServices>().As<IEnderecoServices>().SingleInstance();
            cb.RegisterType<TaxaServices>().As<ITaxaServices>().SingleInstance();
            cb.RegisterType<AppServices>().As<IAppServices>().SingleInstance();
            cb.RegisterType<RecadastramentoService>().As<IRecadastramentoService>().SingleInstance();
            cb.RegisterType<CadastrosOperacionaisService>().As<ICadastrosOperacionaisService>().SingleInstance();

            #endregion

            #region ViewModels

            // AsSelf with no lifetime set uses Autofac's default of a new instance on each
            // resolve. So every request for AlterarLocalidadeViewModel gets fresh state, and it is
            // resolved by its concrete type rather than an interface.
            cb.RegisterType<AlterarLocalidadeViewModel>().AsSelf();           

            #endregion

        }
    }
}
