using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Phone;
using Xunit;

namespace Melnoza.BrinoTra.Tests.App
{
    public class PagesTests
    {
        /// <summary>
        /// Every page registered for a view model is built from its XAML (or its code) and bound,
        /// headless as the phone runs the app: none fails for want of a resource, a control or a
        /// view.
        /// </summary>
        [Fact]
        public void EveryPageOpensFromItsViewModel()
        {
            using (var phone = PhoneHost.Start(new PhoneOptions { UrlBase = "http://127.0.0.1:9", Reset = true }))
            {
                var viewModels = typeof(Melnoza.BrinoTra.Application.App).Assembly.GetTypes()
                    .SelectMany(t => t.GetInterfaces())
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>))
                    .Select(i => i.GetGenericArguments()[0])
                    .Distinct()
                    .ToList();
                var failures = new List<string>();

                phone.OnMainThread(() =>
                {
                    // The pages behind the login read the logged-in user.
                    GlobalResources.Current.Usuario = new UsuarioAutenticadoDTO { usuarioId = "1", funcionalidade = new FuncionalidadeDTO() };
                    var navigation = IoCContainer.Container.Resolve<INavigationService>();
                    foreach (var type in viewModels)
                    {
                        try
                        {
                            // A view model made as the app makes it where it needs no arguments.
                            var viewModel = (NavigationViewModel)(type.GetConstructor(Type.EmptyTypes) != null
                                ? Activator.CreateInstance(type)
                                : RuntimeHelpers.GetUninitializedObject(type));
                            var page = navigation.GetPage(viewModel);
                            if (page.BindingContext != viewModel)
                            {
                                failures.Add($"{type.Name}: the page is not bound to its view model");
                            }
                        }
                        catch (Exception ex)
                        {
                            failures.Add($"{type.Name}: {ex.GetBaseException()}");
                        }
                    }
                    return 0;
                });

                Assert.True(viewModels.Count > 60);
                Assert.True(failures.Count == 0, string.Join("\n", failures));
            }
        }
    }
}
