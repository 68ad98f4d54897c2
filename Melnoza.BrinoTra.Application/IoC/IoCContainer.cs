/*
 * Global Autofac container that view models read to resolve services.
 */
using Autofac;

namespace Melnoza.BrinoTra.Application.IoC
{
    public static class IoCContainer
    {
        public static IContainer Container { get; set; }
    }
}
