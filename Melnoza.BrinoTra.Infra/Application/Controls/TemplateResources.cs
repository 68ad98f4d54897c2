using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// Resource lookup for the template loaders: the elements the template sits in, nearest
    /// first, then the page, then the application.
    /// </summary>
    internal static class TemplateResources
    {
        public static object Find(string key, Page root, object[] parentValues)
        {
            if (parentValues != null)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
            }
            if (root?.Resources != null && root.Resources.TryGetValue(key, out object pageValue))
            {
                return pageValue;
            }
            return Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
