/*
 * Lets XAML attach a command to any view event by name. On attach the behaviour records the view,
 * mirrors its BindingContext so Command and CommandParameter bindings resolve like the view's own,
 * and uses reflection to hook OnEvent to the named event; detaching or renaming the event removes
 * that hook first. Each raised event becomes one command call, gated by CanExecute.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName. The command gets the event
    /// args passed through EventArgsConverter (with CommandParameter as the converter's
    /// parameter); without a converter, CommandParameter, or else the event args.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(
            nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(
            nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// Looked up once for the type; Subscribe binds it to each instance, so the event's
        /// delegate type must accept (object, EventArgs), as
        /// EventHandler&lt;TextChangedEventArgs&gt; does, or CreateDelegate throws.
        /// </summary>
        private static readonly MethodInfo OnEventMethod = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private View _view;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter EventArgsConverter
        {
            get => (IValueConverter)GetValue(EventArgsConverterProperty);
            set => SetValue(EventArgsConverterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Unsubscribe runs before _view is cleared, since removing the handler needs the view
            // instance.
            Unsubscribe();
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // Before attach there is no view to hook, so a name set in XAML waits for
            // OnAttachedTo; afterwards the old handler is removed before the new one is added.
            if (behavior._view == null)
            {
                return;
            }
            behavior.Unsubscribe();
            behavior.Subscribe();
        }

        /// <summary>
        /// Adds a hook without removing any earlier one, so callers unsubscribe first, as
        /// OnEventNameChanged does.
        /// </summary>
        private void Subscribe()
        {
            if (string.IsNullOrEmpty(EventName))
            {
                return;
            }

            // An event name the view's type does not expose throws ArgumentException, at attach or
            // on rename.
            _eventInfo = _view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{_view.GetType().Name} has no event {EventName}.");
            _handler = OnEventMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_view, _handler);
        }

        private void Unsubscribe()
        {
            // A null _eventInfo means nothing is hooked (empty EventName or already removed), so a
            // second call does nothing.
            if (_eventInfo != null)
            {
                _eventInfo.RemoveEventHandler(_view, _handler);
                _eventInfo = null;
                _handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            ICommand command = Command;
            if (command == null)
            {
                return;
            }

            // E.g. with no converter and CommandParameter 5 the command gets 5; with
            // CommandParameter null it gets the event args themselves; a converter returning null
            // yields null even when CommandParameter is set.
            object parameter = EventArgsConverter != null
                ? EventArgsConverter.Convert(eventArgs, typeof(object), CommandParameter, CultureInfo.CurrentUICulture)
                : CommandParameter ?? eventArgs;

            // A command whose CanExecute returns false for this parameter is skipped without
            // notice.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
