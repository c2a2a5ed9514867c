/*
 * Filters what users type into text boxes and NumericUpDown controls, switched on per control
 * through attached properties: a numeric filter, a phone-number filter and a percentage filter.
 * Each Enable property has a change callback that adds or removes a tunnelling TextInput handler
 * on the control. Each handler checks the incoming text against the control's current text and
 * sets Handled to drop the keystroke. For numeric input the behavior also resets an emptied or
 * too-small value once the control has loaded, using Minimum for NumericUpDown and "0" for
 * TextBox.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Apps.MVVM.Behaviors
{
    /// <summary>
    /// Filtert Text-Eingaben nach dem gewünschten Typ. Im Falle von NumericUpDown-Kontrollen
    /// wird sichergestellt, dass der eingegebene Text deren Minimalwert entspricht, auch wenn
    /// die Kontrolle selbst entsprechend nach außen kommuniziert.
    /// </summary>
    public class TextInputFilterBehavior : Behavior<TemplatedControl>
    {
        /// <summary>
        /// Read once when the type is initialised, so a later change of the current culture is not
        /// picked up by the numeric filter.
        /// </summary>
        private static readonly string DecimalSeparator =
           CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Only the numeric filter reads this; Double is the default, and every value except
        /// Integer lets the decimal separator through.
        /// </summary>
        public static readonly AttachedProperty<NumericType> NumericTypeProperty =
            AvaloniaProperty.RegisterAttached<TemplatedControl, NumericType>(
                "NumericType",
                typeof(TextInputFilterBehavior),
                NumericType.Double);

        /// <summary>
        /// Setting this to true or false on a NumericUpDown or TextBox attaches or detaches
        /// NumericInputHandler. Other control types are ignored.
        /// </summary>
        public static readonly AttachedProperty<bool> EnableNumericInputFilterProperty =
            AvaloniaProperty.RegisterAttached<TemplatedControl, bool>(
                "EnableNumericInputFilter",
                typeof(TextInputFilterBehavior));

        /// <summary>
        /// Registered on InputElement rather than TemplatedControl, but the change callback still
        /// reacts only to NumericUpDown and TextBox.
        /// </summary>
        public static readonly AttachedProperty<bool> EnablePhoneNumberInputFilterProperty =
            AvaloniaProperty.RegisterAttached<InputElement, bool>(
                "EnablePhoneNumberInputFilter",
                typeof(TextInputFilterBehavior));

        private const string PhoneNumberAllowedChars = "0123456789+-()";

        /// <summary>
        /// Turns on the 0 to 100 check in PercentageInputHandler for NumericUpDown and TextBox
        /// controls.
        /// </summary>
        public static readonly AttachedProperty<bool> EnablePercentageInputFilterProperty =
            AvaloniaProperty.RegisterAttached<TemplatedControl, bool>(
                "EnablePercentageInputFilter",
                typeof(TextInputFilterBehavior),
                false);

        /// <summary>
        /// Hooks the change callbacks to the attached properties, so setting any of them on an
        /// element, for example from XAML, runs the matching On...Changed method for that element.
        /// </summary>
        static TextInputFilterBehavior()
        {
            EnableNumericInputFilterProperty.Changed.Subscribe(OnEnableNumericInputFilterChanged);
            EnablePhoneNumberInputFilterProperty.Changed.Subscribe(OnEnablePhoneNumberInputFilterChanged);
            EnablePercentageInputFilterProperty.Changed.Subscribe(OnEnablePercentageInputFilterChanged);
        }

        /// <summary>
        /// Returns null for any sender that is neither a NumericUpDown nor a TextBox. The handlers
        /// that check for null then let the input pass untouched.
        /// </summary>
        private static string GetTextValue(object sender) =>
            sender switch
            {
                NumericUpDown numeric => numeric.Text ?? string.Empty,
                TextBox textBox => textBox.Text ?? string.Empty,
                _ => null
            };

        private static bool AllowDecimal(object sender)
        {
            return GetNumericType(sender as TemplatedControl) is not NumericType.Integer;
        }

        public static NumericType GetNumericType(TemplatedControl element) =>
            element.GetValue(NumericTypeProperty);

        public static void SetNumericType(TemplatedControl element, NumericType value) =>
            element.SetValue(NumericTypeProperty, value);

        public static bool GetEnableNumericInputFilter(TemplatedControl element) =>
            element.GetValue(EnableNumericInputFilterProperty);

        public static void SetEnableNumericInputFilter(TemplatedControl element, bool value) =>
            element.SetValue(EnableNumericInputFilterProperty, value);

        /// <summary>
        /// Tunnel routing lets the handler see a keystroke before the control inserts it, so
        /// setting Handled keeps the character out of the text.
        /// </summary>
        private static void OnEnableNumericInputFilterChanged(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            switch (e.Sender)
            {
                case NumericUpDown numericUpDown:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        numericUpDown.AddHandler(InputElement.TextInputEvent, NumericInputHandler, RoutingStrategies.Tunnel);
                        numericUpDown.Loaded += (sender, args) =>
                        {
                            // Subscribed on Loaded, once the control is in the tree. A Value below
                            // Minimum, or a cleared Value, is set back to Minimum. The write is
                            // queued on the UI thread instead of being made inside the change
                            // notification.
                            Observable.Where(numericUpDown.GetObservable(NumericUpDown.ValueProperty), value => value < numericUpDown.Minimum || value is null)
                                      .Subscribe(_ => Dispatcher.UIThread.InvokeAsync(() => numericUpDown.Value = numericUpDown.Minimum));
                            // An emptied text becomes Minimum in the current culture's format, e.g. a
                            // Minimum of 2.5 gives "2,5" under a culture with a comma separator.
                            Observable.Where(numericUpDown.GetObservable(NumericUpDown.TextProperty), string.IsNullOrEmpty)
                                       .Subscribe(_ => Dispatcher.UIThread.InvokeAsync(() => numericUpDown.Text = numericUpDown.Minimum.ToString(CultureInfo.CurrentCulture))); // Setze den Text auf den Minimalwert
                        };
                    }
                    else
                    {
                        numericUpDown.RemoveHandler(InputElement.TextInputEvent, NumericInputHandler);
                    }
                    break;

                case TextBox textBox:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        // A TextBox has no Minimum, so the same input handler is used, but an
                        // emptied text falls back to "0".
                        textBox.AddHandler(InputElement.TextInputEvent, NumericInputHandler, RoutingStrategies.Tunnel);

                        textBox.Loaded += (sender, args) =>
                        {
                            Observable.Where(textBox.GetObservable(TextBox.TextProperty), string.IsNullOrEmpty)
                                .Subscribe(_ => Dispatcher.UIThread.InvokeAsync(() => textBox.Text = "0"));
                        };
                    }
                    else
                    {
                        textBox.RemoveHandler(InputElement.TextInputEvent, NumericInputHandler);
                    }
                    break;
            }
        }

        /// <summary>
        /// Accepts digits and a single decimal separator, and rejects everything else. The
        /// separator is also rejected when NumericType is Integer or when the text already has one.
        /// With a "." culture, typing "." into "3.1" is refused, while typing "4" is accepted.
        /// </summary>
        private static void NumericInputHandler(object sender, TextInputEventArgs e)
        {
            string value = GetTextValue(sender);

            // Wenn es sich um eine Integer-Eingabe handelt, und das Textinput Dezimalstellen enthält.  
            if (!AllowDecimal(sender) && e.Text == DecimalSeparator)
            {
                // An Integer field never accepts the separator, whatever the current text is.
                e.Handled = true;
                return;
            }

            // Wenn der Text bereits ein Dezimaltrennzeichen enthält.
            if (e.Text == DecimalSeparator && value.Contains(DecimalSeparator))
            {
                // Allows at most one separator in the whole text.
                e.Handled = true;
                return;
            }

            // Prüfen, ob die Eingabe eine gültige Zahl ist, insbesondere mit dem Dezimalpunkt.  
            if (e.Text is not null && !char.IsDigit(e.Text, 0) && e.Text != DecimalSeparator)
            {
                // Here e.Text is the separator or starts with a digit, so the keystroke is
                // accepted only if neither holds.
                e.Handled = true;
            }
        }

        // --- EnablePhoneNumberInputFilter ---
        public static bool GetEnablePhoneNumberInputFilter(InputElement element) =>
            element.GetValue(EnablePhoneNumberInputFilterProperty);

        public static void SetEnablePhoneNumberInputFilter(InputElement element, bool value) =>
            element.SetValue(EnablePhoneNumberInputFilterProperty, value);

        /// <summary>
        /// Works like the numeric callback but needs no Loaded reset, because an empty phone number
        /// is left as it is.
        /// </summary>
        private static void OnEnablePhoneNumberInputFilterChanged(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            switch (e.Sender)
            {
                case NumericUpDown numericUpDown:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        numericUpDown.AddHandler(InputElement.TextInputEvent, PhoneNumberInputHandler, RoutingStrategies.Tunnel);
                    }
                    else
                    {
                        numericUpDown.RemoveHandler(InputElement.TextInputEvent, PhoneNumberInputHandler);
                    }
                    break;

                case TextBox textBox:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        textBox.AddHandler(InputElement.TextInputEvent, PhoneNumberInputHandler, RoutingStrategies.Tunnel);
                    }
                    else
                    {
                        textBox.RemoveHandler(InputElement.TextInputEvent, PhoneNumberInputHandler);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each rule tests the whole current text, not the caret position. Only single-character
        /// input is filtered, and longer input such as pasted text passes unchanged.
        /// </summary>
        private static void PhoneNumberInputHandler(object sender, TextInputEventArgs e)
        {
            string currentText = GetTextValue(sender);
            if (currentText is null)
            {
                return;
            }

            if (e.Text is null || e.Text.Length != 1)
            {
                return;
            }

            char inputChar = e.Text[0];

            switch (inputChar)
            {
                // A plus sign is accepted only while the text is empty, so it can only ever be the
                // first character.
                case '+':
                    e.Handled = currentText.Length > 0 || currentText.Contains('+');
                    break;

                // Allows one opening parenthesis per number.
                case '(':
                    e.Handled = currentText.Contains('(');
                    break;

                // A closing parenthesis needs an opening one already in the text and none closed
                // yet. "(030" accepts ")", and "(030)" refuses a second one.
                case ')':
                    e.Handled = !currentText.Contains('(') || currentText.Contains(')');
                    break;

                // Blocks a second hyphen directly after one, e.g. "030-" refuses "-" but "030-1"
                // accepts it.
                case '-':
                    e.Handled = currentText.Length > 0 && currentText[currentText.Length - 1] == '-';
                    break;

                // Digits pass here. Every other character is refused, because the allowed set's
                // symbols are all handled by the cases above.
                default:
                    e.Handled = !PhoneNumberAllowedChars.Contains(inputChar);
                    break;
            }
        }

        // --- EnablePercentageInputFilter ---
        public static bool GetEnablePercentageInputFilter(TemplatedControl element) =>
            element.GetValue(EnablePercentageInputFilterProperty);

        public static void SetEnablePercentageInputFilter(TemplatedControl element, bool value) =>
            element.SetValue(EnablePercentageInputFilterProperty, value);

        private static void OnEnablePercentageInputFilterChanged(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            switch (e.Sender)
            {
                case NumericUpDown numericUpDown:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        numericUpDown.AddHandler(InputElement.TextInputEvent, PercentageInputHandler, RoutingStrategies.Tunnel);
                    }
                    else
                    {
                        numericUpDown.RemoveHandler(InputElement.TextInputEvent, PercentageInputHandler);
                    }
                    break;

                case TextBox textBox:
                    if (e.NewValue.GetValueOrDefault())
                    {
                        textBox.AddHandler(InputElement.TextInputEvent, PercentageInputHandler, RoutingStrategies.Tunnel);
                    }
                    else
                    {
                        textBox.RemoveHandler(InputElement.TextInputEvent, PercentageInputHandler);
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts the typed text at the caret, replacing any selection, and rejects the keystroke
        /// unless the result parses and lies in 0 to 100, e.g. "10" plus "5" gives 105 and is refused.
        /// </summary>
        private static void PercentageInputHandler(object sender, TextInputEventArgs e)
        {
            // The keystroke is judged by the text it would produce, not by the typed character
            // alone.
            string currentText = GetTextValue(sender);
            if (currentText is null)
            {
                return;
            }

            // Versuch, den eingegebenen Wert als decimal zu parsen.
            if (decimal.TryParse(GetResultingText(currentText, e.Source, e.Text), out decimal value))
            {
                // Uses decimal.TryParse with the current culture. A parsed result outside 0 to 100
                // is refused.
                e.Handled = value < 0 || value > 100;
            }
            else
            {
                // A result that does not parse is refused too, so a lone "-" or a second separator
                // never gets in.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the text as it would look after the input. Only a TextBox source has caret and
        /// selection data to use; any other source gets the input appended, e.g. "10" and "5" give
        /// "105".
        /// </summary>
        private static string GetResultingText(string currentText, object source, string input)
        {
            if (source is not TextBox textBox)
            {
                return currentText + input;
            }

            // The selection can run backwards, so start and end are sorted. With no selection, the
            // caret is used as an empty range where the input is inserted.
            int start = Math.Min(textBox.SelectionStart, textBox.SelectionEnd);
            int end = Math.Max(textBox.SelectionStart, textBox.SelectionEnd);
            if (start == end)
            {
                start = end = textBox.CaretIndex;
            }

            // Clamped so that the Substring calls stay within the current text even when the
            // indices run past its length.
            start = Math.Clamp(start, 0, currentText.Length);
            end = Math.Clamp(end, start, currentText.Length);
            // "12345" with selection 1 to 3 and input "9" gives "1" + "9" + "45", which is "1945".
            return currentText.Substring(0, start) + input + currentText.Substring(end);
        }
    }
}
