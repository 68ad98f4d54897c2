/*
 * Keeps a column of RadioButtons in step with ItemsSource and SelectedIndex in both directions.
 * Any change to the source, or to an observable source's contents, rebuilds every button and then
 * reapplies SelectedIndex. Checking a button writes its position back into SelectedIndex. The
 * _updating flag stops the CheckedChanged events raised by this code from feeding back into
 * SelectedIndex.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls.RadioGroup
{
    /// <summary>
    /// A column of radio buttons, one per item of ItemsSource (its text), of which one at most
    /// is checked: SelectedIndex (two-way), -1 for none. The iOS renderer draws the check with
    /// IOSCheckedImage / IOSUncheckedImage.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup), null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Defaults to -1 (none). It is two-way, so a user's pick flows back to the bound
        /// view-model property.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BindableRadioGroup)b).UpdateChecked());

        public static readonly BindableProperty IOSCheckedImageProperty = BindableProperty.Create(
            nameof(IOSCheckedImage), typeof(string), typeof(BindableRadioGroup), null);

        public static readonly BindableProperty IOSUncheckedImageProperty = BindableProperty.Create(
            nameof(IOSUncheckedImage), typeof(string), typeof(BindableRadioGroup), null);

        /// <summary>
        /// A new GUID per instance, so two groups on one page never uncheck each other's buttons.
        /// </summary>
        private readonly string _groupName = Guid.NewGuid().ToString();
        /// <summary>
        /// True while code sets IsChecked; OnRadioCheckedChanged ignores events raised during that
        /// time.
        /// </summary>
        private bool _updating;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public string IOSCheckedImage
        {
            get => (string)GetValue(IOSCheckedImageProperty);
            set => SetValue(IOSCheckedImageProperty, value);
        }

        public string IOSUncheckedImage
        {
            get => (string)GetValue(IOSUncheckedImageProperty);
            set => SetValue(IOSUncheckedImageProperty, value);
        }

        /// <summary>
        /// Moves the subscription from the old observable collection to the new one, so the old
        /// list's changes stop rebuilding this group.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (BindableRadioGroup)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= group.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += group.OnCollectionChanged;
            }
            group.Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// The selection is kept by position, not by item: with SelectedIndex 2, removing item 0
        /// checks the item that is now third.
        /// </summary>
        private void Populate()
        {
            _updating = true;
            Children.Clear();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    // A null item gives a button with null content. The shared GroupName makes
                    // checking one button uncheck the rest.
                    var radio = new RadioButton { Content = item?.ToString(), GroupName = _groupName };
                    radio.CheckedChanged += OnRadioCheckedChanged;
                    Children.Add(radio);
                }
            }
            _updating = false;
            // Called after _updating is cleared because UpdateChecked sets and clears the flag
            // itself.
            UpdateChecked();
        }

        private void UpdateChecked()
        {
            _updating = true;
            // An index of -1, or one past the end (e.g. 5 with 3 buttons), leaves every button
            // unchecked.
            for (int i = 0; i < Children.Count; i++)
            {
                ((RadioButton)Children[i]).IsChecked = i == SelectedIndex;
            }
            _updating = false;
        }

        /// <summary>
        /// Skips the unchecking events, since checking one button unchecks another, and only the
        /// newly checked button reports its index.
        /// </summary>
        private void OnRadioCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (_updating || !e.Value)
            {
                return;
            }
            // The position among Children equals the item's position in ItemsSource, because
            // Populate adds one child per item in order.
            SelectedIndex = Children.IndexOf((View)sender);
        }
    }
}
