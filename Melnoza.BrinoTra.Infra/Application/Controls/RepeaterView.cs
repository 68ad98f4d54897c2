/*
 * Rebuilds a StackLayout's children from ItemsSource and ItemTemplate whenever either property
 * changes, or when an observable source raises CollectionChanged. Each rebuild discards all
 * children and builds a view per item. A DataTemplateSelector chooses the template per item, and a
 * ViewCell template is unwrapped to its View. Each view's BindingContext is its item.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// A StackLayout with one child per item of ItemsSource, made from ItemTemplate (a ViewCell
    /// template gives its View); rebuilt when the source or its collection changes.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        /// <summary>
        /// Its change handler moves the CollectionChanged subscription before rebuilding.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// A new template also rebuilds every child.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), null, propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Unsubscribes from the old observable collection so that it no longer rebuilds this view.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= repeater.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += repeater.OnCollectionChanged;
            }
            repeater.Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// Every call rebuilds everything: adding one item to a list of 50 creates 51 new views.
        /// </summary>
        private void Populate()
        {
            // Cleared before the null check, so a null source or template leaves the layout empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (object item in ItemsSource)
            {
                // A selector is asked per item, so items of the same list can use different
                // templates.
                DataTemplate template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                object content = template.CreateContent();
                // Content that is neither a ViewCell nor a View throws InvalidCastException.
                View view = content is ViewCell cell ? cell.View : (View)content;
                // Template bindings then resolve against the item itself.
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
