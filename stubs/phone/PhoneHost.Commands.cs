/*
 * Turns each shell command into the touch or key the platform would pass to the app. Execute first
 * builds a fresh screen snapshot and then dispatches on the verb. Resolve maps either a number
 * from the previously printed screen or the text an element shows to a target in that snapshot.
 * The handlers then raise the element's own events or set its values through SetValueFromRenderer,
 * as a renderer would. Most handlers first refuse elements that are disabled, that sit under a
 * disabled parent, or that take no touches. Dialog commands act on the topmost dialog, and closed
 * dialogs are dropped from the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melnoza.BrinoTra.Application.Resources;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// The shell's commands: what a user's touches and keys do, as a platform's renderers carry
    /// them to the app (run on the main thread).
    /// </summary>
    public sealed partial class PhoneHost
    {
        public const string Help =
@"Commands (N is a number on the screen, which changes with the screen, or the text the element
shows: tap Entrar, type ""E-mail"" ana@exemplo.com.br):
  tap N              tap element N: a button, a list item, a tappable label / frame / image
                     (a label inside a tappable frame or a list item taps that), a link in a
                     label, a toolbar item, a list item's context action, a tab; a picker /
                     date opens its dialog, an entry takes the focus, a switch / checkbox toggles
  type N TEXT        clear entry N and type TEXT into it, key by key (""type N"" clears it)
  submit N           press the keyboard's Done / Search key on entry or search bar N
  pick N K|TEXT      choose option K (from 1) or the option named TEXT of picker N
  toggle N           flip switch / checkbox N; check radio button N
  date N DD/MM/YYYY  set date picker N (time N HH:MM for a time picker)
  refresh N          pull list N down to refresh it
  navigate N URL     web view N goes to URL (as a link or script in its page would)
  back               the phone's back key: closes a dialog, the side menu, a popup or modal
                     page, else goes back (the page's OnBackButtonPressed first)
  up                 the navigation bar's back arrow (pops the page)
  menu               open / close the side menu
  nfc used|rejected  hold the phone to a validator that accepts / rejects the NFC ticket (the
                     screen right after the app takes it is shown first)
  wait [S]           let S seconds pass (default 1) and show the screen
  show               show the screen again
  help, quit
While a dialog is shown (alert, action sheet, picker, date, prompt, camera, file, fingerprint)
only its buttons are numbered: tap N presses one, or
  ok / yes / sim     the first button (the alert's accept or only button)
  cancel / no / não  the alert's cancel button; back dismisses any dialog
  answer TEXT        the button named TEXT, or the text a prompt / date / file dialog asks for
  pick K|TEXT        an option of the picker shown
After every command the phone waits for the app to settle, then prints reports (* lines), any
error (? lines) and the screen: '== Page ""Title"" (notes) ==' and the numbered elements.
Lines starting with # are comments.
";

        private void Execute(string verb, string rest)
        {
            var fresh = new ScreenWriter(this);
            fresh.Write();
            Dialog dialog = TopDialog;

            switch (verb)
            {
                case "tap":
                case "t":
                    Tap(Resolve(rest, fresh), fresh);
                    break;
                case "type":
                    TypeCommand(rest, fresh, dialog);
                    break;
                case "clear":
                    TypeInto(Resolve(rest, fresh), string.Empty);
                    break;
                case "submit":
                case "enter":
                    Submit(Resolve(rest, fresh));
                    break;
                case "pick":
                case "choose":
                    PickCommand(rest, fresh, dialog);
                    break;
                case "toggle":
                    Toggle(Resolve(rest, fresh));
                    break;
                case "date":
                case "time":
                    DateCommand(rest, fresh);
                    break;
                case "refresh":
                    Refresh(Resolve(rest, fresh));
                    break;
                case "navigate":
                    NavigateCommand(rest, fresh);
                    break;
                case "back":
                    Back();
                    break;
                case "up":
                    Up();
                    break;
                case "menu":
                    Menu();
                    break;
                case "nfc":
                    Nfc(rest);
                    break;
                case "answer":
                    if (dialog == null)
                    {
                        throw new ShellException("no dialog is shown");
                    }
                    dialog.Answer(rest);
                    RemoveClosedDialogs();
                    break;
                case "ok":
                case "yes":
                case "sim":
                    if (dialog == null)
                    {
                        throw new ShellException("no dialog is shown");
                    }
                    if (dialog.FindButton(verb) >= 0)
                    {
                        dialog.Press(dialog.FindButton(verb));
                    }
                    else
                    {
                        dialog.Press(0);
                    }
                    RemoveClosedDialogs();
                    break;
                case "cancel":
                case "cancelar":
                case "no":
                case "não":
                case "nao":
                    if (dialog == null)
                    {
                        throw new ShellException("no dialog is shown");
                    }
                    int named = dialog.FindButton(verb);
                    if (named >= 0)
                    {
                        dialog.Press(named);
                    }
                    else if (dialog is AlertDialog && dialog.Buttons.Count > 1)
                    {
                        dialog.Press(dialog.Buttons.Count - 1);
                    }
                    else
                    {
                        dialog.Dismiss();
                    }
                    RemoveClosedDialogs();
                    break;
                default:
                    throw new ShellException($"unknown command \"{verb}\" (help lists them)");
            }
        }

        /// <summary>
        /// The element a command names: a number from the last screen shown (it must still be on
        /// the screen), or text the element shows ("tap Entrar", "tap Tentar novamente").
        /// </summary>
        private Target Resolve(string selector, ScreenWriter fresh)
        {
            selector = selector.Trim();
            if (selector.Length == 0)
            {
                throw new ShellException("which element? (a number from the screen, or its text)");
            }
            if (int.TryParse(selector, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                Target old = _targets.FirstOrDefault(t => t.Number == number);
                if (old == null)
                {
                    throw new ShellException($"there is no {number} on the screen");
                }
                Target now = fresh.Targets.FirstOrDefault(t => t.SameAs(old));
                if (now == null)
                {
                    throw new ShellException($"{number} ({old.Text}) is no longer on the screen");
                }
                return now;
            }

            string text = selector.Length > 1 && selector.StartsWith("\"") && selector.EndsWith("\"") ? selector.Substring(1, selector.Length - 2) : selector;
            var matches = fresh.Targets.Where(t => t.Text.Contains("\"" + text + "\"", StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (matches.Count == 0)
            {
                matches = fresh.Targets.Where(t => t.Text.Contains(text, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            if (matches.Count == 1)
            {
                return matches[0];
            }
            if (matches.Count == 0)
            {
                throw new ShellException($"nothing on the screen shows \"{text}\"");
            }
            throw new ShellException($"\"{text}\" is on the screen {matches.Count} times ({string.Join(", ", matches.Select(m => m.Number))}): name one by its number");
        }

        /// <summary>
        /// "N VALUE" or "\"TEXT\" VALUE": the element named, and the rest.
        /// </summary>
        private static (string Selector, string Value) SplitSelector(string rest)
        {
            rest = rest.Trim();
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end > 0)
                {
                    return (rest.Substring(0, end + 1), rest.Substring(end + 1).TrimStart());
                }
            }
            int space = rest.IndexOf(' ');
            return space < 0 ? (rest, string.Empty) : (rest.Substring(0, space), rest.Substring(space + 1));
        }

        private void Tap(Target target, ScreenWriter fresh)
        {
            switch (target.Kind)
            {
                case "dialog button":
                    ((Dialog)target.Key).Press(target.Index);
                    RemoveClosedDialogs();
                    return;
                case "tab":
                    ((TabbedPage)target.Owner).CurrentPage = (Page)target.Key;
                    return;
                case "toolbar":
                case "context action":
                    var toolbarItem = (MenuItem)target.Key;
                    if (!toolbarItem.IsEnabled)
                    {
                        throw new ShellException($"{target.Number} is disabled");
                    }
                    ((IMenuItemController)toolbarItem).Activate();
                    return;
                case "item":
                    TapItem(target);
                    return;
                case "link":
                    var span = (Span)target.Key;
                    var label = (Label)target.Owner;
                    CheckInteractive(label, target);
                    foreach (TapGestureRecognizer recognizer in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        recognizer.SendTapped(label);
                    }
                    return;
                case "switch cell":
                    var switchCell = (SwitchCell)target.Key;
                    switchCell.On = !switchCell.On;
                    return;
                case "cell":
                    var cell = (Cell)target.Key;
                    if (!cell.IsEnabled)
                    {
                        throw new ShellException($"{target.Number} is disabled");
                    }
                    ((ITableViewController)target.Owner).Model.RowSelected(cell);
                    return;
            }

            if (!(target.Key is VisualElement element))
            {
                throw new ShellException($"{target.Number} does nothing when tapped");
            }
            CheckInteractive(element, target);
            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return;
                case Picker picker:
                    OpenPicker(picker);
                    return;
                case DatePicker _:
                case TimePicker _:
                    ChangeFocus(element, true);
                    return;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    if (!IsTappableView(element))
                    {
                        FocusOn(element);
                        return;
                    }
                    break;
                case Switch _:
                case CheckBox _:
                case RadioButton _:
                    Toggle(target);
                    return;
            }

            // A tap goes to the nearest tappable view holding it, else to the list item holding it.
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is View view && ScreenWriter.IsTappable(view))
                {
                    foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        recognizer.SendTapped(view);
                    }
                    return;
                }
                Target item = fresh.Targets.FirstOrDefault(t => t.Kind == "item" && (ReferenceEquals(t.Key, e) || (t.Owner is ItemsView && ReferenceEquals(e.Parent, t.Owner) && ReferenceEquals(e.BindingContext, t.Item))));
                if (item != null)
                {
                    TapItem(item);
                    return;
                }
                if (e is Page)
                {
                    break;
                }
            }
            throw new ShellException($"{target.Number} ({target.Text}) does nothing when tapped");
        }

        private static bool IsTappableView(VisualElement element)
        {
            return element is View view && ScreenWriter.IsTappable(view);
        }

        private void TapItem(Target target)
        {
            switch (target.Owner)
            {
                case ListView list:
                    var cell = (Cell)target.Key;
                    CheckInteractive(list, target);
                    if (!cell.IsEnabled)
                    {
                        throw new ShellException($"{target.Number} is disabled");
                    }
                    if (target.Group >= 0)
                    {
                        list.NotifyRowTapped(target.Group, target.Index, cell);
                    }
                    else
                    {
                        list.NotifyRowTapped(target.Index, cell);
                    }
                    return;
                case SelectableItemsView selectable:
                    CheckInteractive(selectable, target);
                    if (selectable.SelectionMode == SelectionMode.Single)
                    {
                        selectable.SelectedItem = target.Item;
                    }
                    else if (selectable.SelectionMode == SelectionMode.Multiple)
                    {
                        var selected = selectable.SelectedItems.ToList();
                        if (!selected.Remove(target.Item))
                        {
                            selected.Add(target.Item);
                        }
                        selectable.UpdateSelectedItems(selected);
                    }
                    else
                    {
                        throw new ShellException($"{target.Number} does nothing when tapped (the list selects nothing)");
                    }
                    return;
                default:
                    throw new ShellException($"{target.Number} does nothing when tapped");
            }
        }

        private static void CheckInteractive(VisualElement element, Target target)
        {
            bool self = true;
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual)
                {
                    if (!visual.IsEnabled)
                    {
                        throw new ShellException($"{target.Number} is disabled");
                    }
                    if (visual.InputTransparent && (self || (visual is Layout layout && layout.CascadeInputTransparent)))
                    {
                        throw new ShellException($"{target.Number} takes no touches (input transparent)");
                    }
                }
                if (e is Cell cell && !cell.IsEnabled)
                {
                    throw new ShellException($"{target.Number} is disabled");
                }
                self = false;
                if (e is Page)
                {
                    break;
                }
            }
        }

        private void TypeCommand(string rest, ScreenWriter fresh, Dialog dialog)
        {
            if (dialog != null && dialog.TakesText)
            {
                dialog.Answer(rest);
                RemoveClosedDialogs();
                return;
            }
            (string selector, string text) = SplitSelector(rest);
            TypeInto(Resolve(selector, fresh), text);
        }

        private void TypeInto(Target target, string text)
        {
            switch (target.Key)
            {
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    CheckInteractive(input, target);
                    if (input.IsReadOnly)
                    {
                        throw new ShellException($"{target.Number} is read-only");
                    }
                    FocusOn(input);
                    var controller = (IElementController)input;
                    if (!string.IsNullOrEmpty(input.Text))
                    {
                        controller.SetValueFromRenderer(InputView.TextProperty, string.Empty);
                    }
                    foreach (char c in text)
                    {
                        string current = input.Text ?? string.Empty;
                        if (current.Length >= input.MaxLength)
                        {
                            break;
                        }
                        controller.SetValueFromRenderer(InputView.TextProperty, current + c);
                    }
                    return;
                // The cell takes the text whatever its IsEnabled, unlike the platform's EntryCell
                // renderer, which disables its editor for a disabled cell.
                case EntryCell entryCell:
                    entryCell.Text = text;
                    return;
                default:
                    throw new ShellException($"{target.Number} ({target.Text}) takes no text");
            }
        }

        private void Submit(Target target)
        {
            switch (target.Key)
            {
                case SearchBar searchBar:
                    CheckInteractive(searchBar, target);
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    return;
                case Entry entry:
                    CheckInteractive(entry, target);
                    ((IEntryController)entry).SendCompleted();
                    return;
                case Editor editor:
                    CheckInteractive(editor, target);
                    ((IEditorController)editor).SendCompleted();
                    Unfocus(editor);
                    return;
                case EntryCell entryCell:
                    ((IEntryCellController)entryCell).SendCompleted();
                    return;
                default:
                    throw new ShellException($"{target.Number} ({target.Text}) is not an entry");
            }
        }

        private void PickCommand(string rest, ScreenWriter fresh, Dialog dialog)
        {
            if (dialog != null)
            {
                if (rest.Length == 0)
                {
                    throw new ShellException("pick what? (a number or an option's text)");
                }
                PickInDialog(dialog, rest);
                return;
            }
            (string selector, string choice) = SplitSelector(rest);
            Target target = Resolve(selector, fresh);
            if (!(target.Key is Picker picker))
            {
                throw new ShellException($"{target.Number} ({target.Text}) is not a picker");
            }
            CheckInteractive(picker, target);
            int index = OptionIndex(picker.Items.ToList(), choice);
            FocusOn(picker);
            ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
            Unfocus(picker);
        }

        private void PickInDialog(Dialog dialog, string choice)
        {
            int index = OptionIndex(dialog.Buttons, choice);
            dialog.Press(index);
            RemoveClosedDialogs();
        }

        private static int OptionIndex(IReadOnlyList<string> options, string choice)
        {
            bool isNumber = int.TryParse(choice.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number);
            if (isNumber && number >= 1 && number <= options.Count)
            {
                return number - 1;
            }
            for (int i = 0; i < options.Count; i++)
            {
                if (string.Equals(options[i]?.Trim(), choice.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            var partial = options.Select((o, i) => (o, i)).Where(p => p.o != null && p.o.IndexOf(choice.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            if (partial.Count == 1)
            {
                return partial[0].i;
            }
            if (isNumber && partial.Count == 0)
            {
                throw new ShellException($"there is no option {number} (1 to {options.Count})");
            }
            throw new ShellException(partial.Count == 0 ? $"no option \"{choice}\"" : $"\"{choice}\" names {partial.Count} options");
        }

        private void Toggle(Target target)
        {
            var element = target.Key as VisualElement;
            if (element != null)
            {
                CheckInteractive(element, target);
            }
            var controller = target.Key as IElementController;
            switch (target.Key)
            {
                case Switch toggle:
                    controller.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return;
                case CheckBox checkBox:
                    controller.SetValueFromRenderer(CheckBox.IsCheckedProperty, !checkBox.IsChecked);
                    return;
                case RadioButton radio:
                    controller.SetValueFromRenderer(RadioButton.IsCheckedProperty, true);
                    return;
                // The cell flips whatever its IsEnabled, unlike the platform's SwitchCell
                // renderer, which disables its switch for a disabled cell.
                case SwitchCell switchCell:
                    switchCell.On = !switchCell.On;
                    return;
                default:
                    throw new ShellException($"{target.Number} ({target.Text}) can't be toggled");
            }
        }

        private void DateCommand(string rest, ScreenWriter fresh)
        {
            (string selector, string value) = SplitSelector(rest);
            Target target = Resolve(selector, fresh);
            switch (target.Key)
            {
                case DatePicker datePicker:
                    CheckInteractive(datePicker, target);
                    var dateDialog = new DateDialog(datePicker, () => Unfocus(datePicker));
                    FocusOn(datePicker);
                    try
                    {
                        dateDialog.Answer(value);
                    }
                    finally
                    {
                        Unfocus(datePicker);
                    }
                    return;
                case TimePicker timePicker:
                    CheckInteractive(timePicker, target);
                    var timeDialog = new TimeDialog(timePicker, () => Unfocus(timePicker));
                    FocusOn(timePicker);
                    try
                    {
                        timeDialog.Answer(value);
                    }
                    finally
                    {
                        Unfocus(timePicker);
                    }
                    return;
                default:
                    throw new ShellException($"{target.Number} ({target.Text}) is not a date or time picker");
            }
        }

        private void Refresh(Target target)
        {
            switch (target.Key)
            {
                case ListView list:
                    if (!list.IsPullToRefreshEnabled)
                    {
                        throw new ShellException($"{target.Number} can't be pulled to refresh");
                    }
                    list.BeginRefresh();
                    return;
                case View view when view.Parent is RefreshView refreshView:
                    refreshView.IsRefreshing = true;
                    return;
                default:
                    throw new ShellException($"{target.Number} ({target.Text}) is not a list");
            }
        }

        private void NavigateCommand(string rest, ScreenWriter fresh)
        {
            (string selector, string url) = SplitSelector(rest);
            Target target = Resolve(selector, fresh);
            if (!(target.Key is WebView webView))
            {
                throw new ShellException($"{target.Number} ({target.Text}) is not a web view");
            }
            url = url.Trim();
            if (url.Length == 0)
            {
                throw new ShellException("navigate N URL: the URL is missing");
            }
            Navigate(webView, url);
        }

        private void Back()
        {
            Dialog dialog = TopDialog;
            if (dialog != null)
            {
                dialog.Dismiss();
                RemoveClosedDialogs();
                return;
            }
            Page root = App.MainPage;
            if (root == null)
            {
                return;
            }
            FlyoutPage open = FindFlyout(root);
            Page top = root.Navigation.ModalStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                {
                    root.Navigation.PopModalAsync();
                }
                return;
            }
            if (open != null && open.IsPresented)
            {
                ((IElementController)open).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, false);
                return;
            }
            if (!root.SendBackButtonPressed())
            {
                // Android's default back handling leaves the activity here. This stub only sends
                // the app OnSleep and sets InBackground, and nothing is torn down.
                Report("device: back on the first page closes the app (Android)");
                InBackground = true;
                App.SendSleep();
            }
        }

        private void Up()
        {
            Page page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            NavigationPage innermost = null;
            while (page != null)
            {
                if (page is NavigationPage navigation)
                {
                    innermost = navigation;
                    page = navigation.CurrentPage;
                }
                else if (page is FlyoutPage flyout)
                {
                    page = flyout.Detail;
                }
                else if (page is MultiPage<Page> multi)
                {
                    page = multi.CurrentPage;
                }
                else
                {
                    break;
                }
            }
            if (innermost == null || innermost.Navigation.NavigationStack.Count < 2)
            {
                throw new ShellException("there is no back arrow on this page");
            }
            innermost.PopAsync();
        }

        private void Menu()
        {
            Page page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            FlyoutPage flyout = FindFlyout(page);
            if (flyout == null)
            {
                throw new ShellException("this page has no side menu");
            }
            ((IElementController)flyout).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, !flyout.IsPresented);
        }

        private static FlyoutPage FindFlyout(Page page)
        {
            while (page != null)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        return flyout;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case MultiPage<Page> multi:
                        page = multi.CurrentPage;
                        break;
                    default:
                        return null;
                }
            }
            return null;
        }

        private void Nfc(string rest)
        {
            switch (rest.Trim().ToLowerInvariant())
            {
                case "used":
                    Report("device: a validator reads the NFC ticket and accepts it");
                    GlobalResources.Current.InvokeHCETicketUsedEvent();
                    break;
                case "rejected":
                    Report("device: a validator reads the NFC ticket and rejects it");
                    GlobalResources.Current.InvokeHCETicketRejectedEvent();
                    break;
                default:
                    throw new ShellException("nfc used or nfc rejected");
            }
            // The app shows the validator's answer for a 2-second Task.Delay, which settling waits
            // out: the screen right after the app took the event, before the usual one.
            Report("right after it the app shows:\n" + new ScreenWriter(this).Write().TrimEnd());
        }

        private void RemoveClosedDialogs()
        {
            lock (_dialogGate)
            {
                _dialogs.RemoveAll(d => d.Closed);
            }
        }
    }
}
