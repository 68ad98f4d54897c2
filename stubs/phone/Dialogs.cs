using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// Something the phone shows over the page and waits on: an alert, an action sheet, a prompt,
    /// a picker's or date picker's dialog, or a device prompt (camera, file, fingerprint). While
    /// one is shown only its buttons can be used; "back" dismisses it.
    /// </summary>
    public abstract class Dialog
    {
        /// <summary>
        /// What it is ("alert", "action sheet" ...), shown in its heading.
        /// </summary>
        public abstract string Kind { get; }

        public virtual string Title => null;

        /// <summary>
        /// Its text lines under the heading.
        /// </summary>
        public virtual IEnumerable<string> Lines => Enumerable.Empty<string>();

        public abstract IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// Whether "answer TEXT" gives it text (a prompt, a date, a file path) rather than naming
        /// a button.
        /// </summary>
        public virtual bool TakesText => false;

        /// <summary>
        /// How to answer it, shown under the buttons.
        /// </summary>
        public virtual string Hint => null;

        /// <summary>
        /// Set when the dialog has its answer; the host then takes it away.
        /// </summary>
        public bool Closed { get; protected set; }

        public abstract void Press(int button);

        public virtual void Answer(string text)
        {
            int index = FindButton(text);
            if (index < 0)
            {
                throw new ShellException($"the {Kind} has no button \"{text}\"");
            }
            Press(index);
        }

        /// <summary>
        /// The back key, or a touch outside it.
        /// </summary>
        public abstract void Dismiss();

        public int FindButton(string text)
        {
            for (int i = 0; i < Buttons.Count; i++)
            {
                if (string.Equals(Buttons[i]?.Trim(), text.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Page.DisplayAlert, as the renderer's dialog: accept (if any) and cancel.
    /// </summary>
    public class AlertDialog : Dialog
    {
        private readonly AlertArguments _args;

        public AlertDialog(AlertArguments args)
        {
            _args = args;
        }

        public override string Kind => "alert";

        public override string Title => _args.Title;

        public override IEnumerable<string> Lines => string.IsNullOrWhiteSpace(_args.Message) ? Enumerable.Empty<string>() : _args.Message.Replace("\r\n", "\n").TrimEnd().Split('\n');

        public override IReadOnlyList<string> Buttons => _args.Accept != null ? new[] { _args.Accept, _args.Cancel } : new[] { _args.Cancel };

        public override void Press(int button)
        {
            Closed = true;
            _args.SetResult(_args.Accept != null && button == 0);
        }

        public override void Dismiss()
        {
            Closed = true;
            _args.SetResult(false);
        }
    }

    /// <summary>
    /// Page.DisplayActionSheet: the options, then destruction and cancel; back answers null.
    /// </summary>
    public class ActionSheetDialog : Dialog
    {
        private readonly ActionSheetArguments _args;
        private readonly List<string> _buttons;

        public ActionSheetDialog(ActionSheetArguments args)
        {
            _args = args;
            _buttons = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            if (args.Destruction != null)
            {
                _buttons.Add(args.Destruction);
            }
            if (args.Cancel != null)
            {
                _buttons.Add(args.Cancel);
            }
        }

        public override string Kind => "action sheet";

        public override string Title => _args.Title;

        public override IReadOnlyList<string> Buttons => _buttons;

        public override void Press(int button)
        {
            Closed = true;
            _args.SetResult(_buttons[button]);
        }

        public override void Dismiss()
        {
            Closed = true;
            _args.SetResult(null);
        }
    }

    /// <summary>
    /// Page.DisplayPromptAsync: "answer TEXT" gives the text and accepts.
    /// </summary>
    public class PromptDialog : Dialog
    {
        private readonly PromptArguments _args;

        public PromptDialog(PromptArguments args)
        {
            _args = args;
        }

        public override string Kind => "prompt";

        public override string Title => _args.Title;

        public override IEnumerable<string> Lines
        {
            get
            {
                if (!string.IsNullOrEmpty(_args.Message))
                {
                    yield return _args.Message;
                }
                yield return $"field \"{_args.Placeholder}\" = \"{_args.InitialValue}\"";
            }
        }

        public override IReadOnlyList<string> Buttons => new[] { _args.Accept, _args.Cancel };

        public override bool TakesText => true;

        public override string Hint => "answer TEXT gives the text and presses " + _args.Accept;

        public override void Press(int button)
        {
            Closed = true;
            _args.SetResult(button == 0 ? _args.InitialValue ?? string.Empty : null);
        }

        public override void Answer(string text)
        {
            Closed = true;
            _args.SetResult(text);
        }

        public override void Dismiss()
        {
            Closed = true;
            _args.SetResult(null);
        }
    }

    /// <summary>
    /// The list a Picker opens when tapped or focused: choosing an item selects it and closes.
    /// </summary>
    public class PickerDialog : Dialog
    {
        private readonly Picker _picker;
        private readonly Action _closed;

        public PickerDialog(Picker picker, Action closed)
        {
            _picker = picker;
            _closed = closed;
        }

        public Picker Picker => _picker;

        public override string Kind => "picker";

        public override string Title => string.IsNullOrEmpty(_picker.Title) ? null : _picker.Title;

        public override IReadOnlyList<string> Buttons => _picker.Items.ToList();

        public override string Hint => Buttons.Count == 0 ? "(no items; back closes it)" : null;

        public override void Press(int button)
        {
            Closed = true;
            ((IElementController)_picker).SetValueFromRenderer(Picker.SelectedIndexProperty, button);
            _closed();
        }

        public override void Dismiss()
        {
            Closed = true;
            _closed();
        }
    }

    /// <summary>
    /// The calendar a DatePicker opens: "answer dd/mm/yyyy" sets the date.
    /// </summary>
    public class DateDialog : Dialog
    {
        private readonly DatePicker _picker;
        private readonly Action _closed;

        public DateDialog(DatePicker picker, Action closed)
        {
            _picker = picker;
            _closed = closed;
        }

        public override string Kind => "date";

        public override IEnumerable<string> Lines
        {
            get
            {
                yield return $"date {_picker.Date:dd/MM/yyyy} (from {_picker.MinimumDate:dd/MM/yyyy} to {_picker.MaximumDate:dd/MM/yyyy})";
            }
        }

        public override IReadOnlyList<string> Buttons => new[] { "OK", "Cancelar" };

        public override bool TakesText => true;

        public override string Hint => "answer DD/MM/YYYY sets the date";

        public override void Press(int button)
        {
            Closed = true;
            _closed();
        }

        public override void Answer(string text)
        {
            DateTime date = ParseDate(text);
            if (date < _picker.MinimumDate || date > _picker.MaximumDate)
            {
                throw new ShellException($"the date must be from {_picker.MinimumDate:dd/MM/yyyy} to {_picker.MaximumDate:dd/MM/yyyy}");
            }
            Closed = true;
            ((IElementController)_picker).SetValueFromRenderer(DatePicker.DateProperty, date);
            _closed();
        }

        public override void Dismiss()
        {
            Closed = true;
            _closed();
        }

        public static DateTime ParseDate(string text)
        {
            string[] formats = { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" };
            if (!DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                throw new ShellException($"\"{text}\" is not a date (DD/MM/YYYY)");
            }
            return date;
        }
    }

    /// <summary>
    /// The clock a TimePicker opens: "answer HH:MM" sets the time.
    /// </summary>
    public class TimeDialog : Dialog
    {
        private readonly TimePicker _picker;
        private readonly Action _closed;

        public TimeDialog(TimePicker picker, Action closed)
        {
            _picker = picker;
            _closed = closed;
        }

        public override string Kind => "time";

        public override IEnumerable<string> Lines
        {
            get
            {
                yield return $"time {_picker.Time:hh\\:mm}";
            }
        }

        public override IReadOnlyList<string> Buttons => new[] { "OK", "Cancelar" };

        public override bool TakesText => true;

        public override string Hint => "answer HH:MM sets the time";

        public override void Press(int button)
        {
            Closed = true;
            _closed();
        }

        public override void Answer(string text)
        {
            if (!TimeSpan.TryParseExact(text.Trim(), new[] { "h\\:mm", "hh\\:mm" }, CultureInfo.InvariantCulture, out TimeSpan time))
            {
                throw new ShellException($"\"{text}\" is not a time (HH:MM)");
            }
            Closed = true;
            ((IElementController)_picker).SetValueFromRenderer(TimePicker.TimeProperty, time);
            _closed();
        }

        public override void Dismiss()
        {
            Closed = true;
            _closed();
        }
    }

    /// <summary>
    /// A device prompt a library stand-in raises (camera, gallery, file, fingerprint ...):
    /// its buttons complete it with a value; when it takes text, "answer TEXT" does.
    /// </summary>
    public class DevicePromptDialog<T> : Dialog
    {
        private readonly string _kind;
        private readonly string _title;
        private readonly string[] _lines;
        private readonly IReadOnlyList<(string Text, T Value)> _buttons;
        private readonly Func<string, T> _fromText;
        private readonly T _dismissed;
        private readonly string _hint;

        public DevicePromptDialog(string kind, string title, string[] lines, IReadOnlyList<(string Text, T Value)> buttons, T dismissed, Func<string, T> fromText = null, string hint = null)
        {
            _kind = kind;
            _title = title;
            _lines = lines ?? new string[0];
            _buttons = buttons;
            _dismissed = dismissed;
            _fromText = fromText;
            _hint = hint;
        }

        public TaskCompletionSource<T> Result { get; } = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public override string Kind => _kind;

        public override string Title => _title;

        public override IEnumerable<string> Lines => _lines;

        public override IReadOnlyList<string> Buttons => _buttons.Select(b => b.Text).ToList();

        public override bool TakesText => _fromText != null;

        public override string Hint => _hint;

        public override void Press(int button)
        {
            Closed = true;
            Result.TrySetResult(_buttons[button].Value);
        }

        public override void Answer(string text)
        {
            if (_fromText == null)
            {
                base.Answer(text);
                return;
            }
            int index = FindButton(text);
            if (index >= 0)
            {
                Press(index);
                return;
            }
            T value = _fromText(text);
            Closed = true;
            Result.TrySetResult(value);
        }

        public override void Dismiss()
        {
            Closed = true;
            Result.TrySetResult(_dismissed);
        }
    }

    /// <summary>
    /// A command the shell can't carry out; its message is shown and nothing changes.
    /// </summary>
    public class ShellException : Exception
    {
        public ShellException(string message) : base(message)
        {
        }
    }
}
