/*
 * Restricts a WPF text box to decimal or integer input and checks the entered number against a
 * range. PreviewKeyDown saves the caret position before each key is applied. TextChanged then
 * validates the new text and, if it is rejected, restores the last accepted string and that caret
 * position. When focus leaves, empty or out-of-range text pulls focus back with a beep. Accepted
 * decimals are then padded to a fixed number of places.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrimerelValvovia.UIComponents.Controls
{
    public class NumericTextBox: TextBox
    {
        public NumericTextBox()
        {
            // By default the box takes decimals from 0.0 to 10000.9.
            IsDouble = true;
            MinValue = 0.0;
            MaxValue = 10000.9;
            this.TextChanged += new TextChangedEventHandler(OnTextChanged);
            this.LostFocus += NumericTextBox_LostFocus;
            this.PreviewKeyDown += NumericTextBox_PreviewKeyDown;
        }

        /// <summary>
        /// Holds the last text that LeaveOnlyNumbers accepted; OnTextChanged writes it back after a
        /// rejected edit.
        /// </summary>
        private string _previousString=string.Empty;
        private int _caretPos;

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(object), typeof(NumericTextBox),
            new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsParentMeasure
             | FrameworkPropertyMetadataOptions.AffectsRender));

        static NumericTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox),
                new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }

        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        public bool IsDouble { get; set;}
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public bool IsTolerance { get; set; }


        /// <summary>
        /// Returns true and records the text when it parses and matches the pattern for the current
        /// mode. Empty text returns false, but it has already been stored, so the restore leaves
        /// the box empty.
        /// </summary>
        private bool LeaveOnlyNumbers(string inString)
        {
            if (string.IsNullOrEmpty(inString))
            {
                _previousString = inString;
            }

            if (IsDouble)
            {
                // A leading dot is prefixed with "0", so ".5" is checked and stored as "0.5".
                if (inString.StartsWith("."))
                {
                    inString = "0" + inString;
                }
                double val;

                // Allows up to 9 integer digits and up to 4 fraction digits: "123.4567" passes but
                // "123.45678" fails. The tolerance pattern below allows only 3 fraction digits.
                string regEx = @"\A([0-9]{1,9}[.]?)?([.][0-9]{1,4})?\z";
                if (IsTolerance)
                {
                    regEx = @"\A([0-9]{1,9}[.]?)?([.][0-9]{1,3})?\z";
                }
                if (double.TryParse(inString, out val) && (Regex.IsMatch(inString, regEx)))
                {
                    _previousString = inString;
                    return true;
                }
            }
            else
            {
                int val;

                // Checks the parsed value rather than the typed text, so "007" is stored as "7". A
                // minus sign or more than 5 digits is rejected.
                if (int.TryParse(inString, out val) && (Regex.IsMatch(val.ToString(), @"\A([0-9]{1,5})\z")))
                {
                    _previousString = val.ToString();
                    return true;
                }
            }

            return false;
        }

        protected void OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            if (!LeaveOnlyNumbers(Text))
            {
                Text = _previousString;
                SelectionStart = _caretPos;
            }
        }

        protected override void OnPreviewLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            // Runs whenever the control losing focus is any NumericTextBox. Text that fails to
            // parse counts as 0 for the range check.
            if (e.OldFocus as NumericTextBox != null)
            {
                if (string.IsNullOrEmpty(Text))
                {
                    ReturnFocusToControl(e);
                    return;
                }
                double val;

                double.TryParse(Text, out val);

                if ((val < MinValue) || (val > MaxValue))
                {
                    ReturnFocusToControl(e);
                }
            }
        }

        private void ReturnFocusToControl(KeyboardFocusChangedEventArgs e)
        {
            this.Focus();
            System.Media.SystemSounds.Beep.Play();
            // Marking the event handled cancels the focus change.
            e.Handled = true;
        }

        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                double val;
                double.TryParse(Text, out val);

                if (IsTolerance && IsDouble)
                {
                    // For example, 2.5 becomes "2.500" in tolerance mode and "2.5000" in plain
                    // decimal mode. Integer mode keeps the text as it is.
                    Text = val.ToString("0.000");
                }
                else if (IsDouble)
                {
                    Text = string.Format("{0:0.0000}", val);
                }
            }
        }

        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Saved before the key changes the text, so OnTextChanged can put the caret back after
            // a rejected edit.
            _caretPos = CaretIndex;
            SelectionStart = CaretIndex;
        }
    }
}
