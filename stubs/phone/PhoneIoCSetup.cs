using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// The phone's IoCSetup, as a platform head's (e.g. an AndroidIoCSetup) would be: the app's
    /// own registrations, then the device-side services the app resolves.
    /// </summary>
    public class PhoneIoCSetup : IoCSetup
    {
        private readonly PhoneHost _host;

        public PhoneIoCSetup(PhoneHost host)
        {
            _host = host;
        }

        protected override void RegisterDependencies(ContainerBuilder cb)
        {
            base.RegisterDependencies(cb);

            cb.RegisterInstance(_host.Device).As<IDevice>();
            cb.RegisterInstance(_host.AppVersion).As<IAppVersion>();
            cb.RegisterInstance(_host.SQLite).As<ISQLite>();
            cb.RegisterInstance(_host.KeyboardHelper).As<IKeyboardHelper>();
            cb.RegisterInstance(new PhoneFacebookService(_host)).As<IFacebookService>();
            cb.RegisterInstance(new PhoneGoogleService(_host)).As<IGoogleService>();
            cb.RegisterInstance(new PhoneAdyenService(_host)).As<IAdyenService>();
            cb.RegisterInstance(new PhoneNFCService(_host, _host.Options.Nfc)).As<INFCService>();
            cb.RegisterInstance(new PhoneBarcodeServices()).As<IBarcodeServices>();
        }
    }
}
