/*
 * Scans the assembly that holds App by reflection and calls the generic
 * INavigationService.Register once for each view and view-model pair it finds.
 */
using System;
using System.Linq;
using System.Reflection;
using Melnoza.BrinoTra.Infra.Application.Navigation;

namespace Melnoza.BrinoTra.Application.IoC
{
    /// <summary>
    /// Registers every page of the app with the view model it shows: each page implementing
    /// IViewFor&lt;TViewModel&gt;.
    /// </summary>
    public class RegisterNavigationServiceViews : IRegisterNavigationServiceViews
    {
        public void RegisterViews(INavigationService navigationService)
        {
            MethodInfo register = typeof(INavigationService).GetMethod(nameof(INavigationService.Register));
            // Only concrete types with a public parameterless constructor qualify. A type that
            // implements IViewFor for several view models yields one pair per interface.
            var pages = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .SelectMany(t => t.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>))
                    .Select(i => new { View = t, ViewModel = i.GetGenericArguments()[0] }));
            foreach (var page in pages)
            {
                // Type arguments go in the order view model, then view.
                register.MakeGenericMethod(page.ViewModel, page.View).Invoke(navigationService, null);
            }
        }
    }
}
