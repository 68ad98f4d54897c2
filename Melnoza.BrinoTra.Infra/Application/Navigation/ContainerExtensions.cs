using Autofac;

namespace Melnoza.BrinoTra.Infra.Application.Navigation
{
    /// <summary>
    /// Lets <c>IoCContainer.Container.Resolve&lt;T&gt;()</c> compile in the files that import
    /// this namespace but not Autofac. Where both are imported this overload is the better match
    /// (IContainer rather than IComponentContext), so the call is not ambiguous.
    /// </summary>
    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainer container)
        {
            return ResolutionExtensions.Resolve<T>(container);
        }
    }
}
