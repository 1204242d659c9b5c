// Replacement for Xceed.Wpf.Toolkit's DateTimeUpDown (Extended.Wpf.Toolkit is not served here):
// a text box that holds a DateTime? Value, shows it in its Format, and takes typed text or the
// Up/Down keys to change it. Only the members the program's XAML and code use.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        ShortDate,
        ShortTime,
        Custom
    }

    /// <summary>
    /// A plain TextBox with no spinner buttons, unlike the Xceed control, which shows up and down
    /// buttons beside the text.
    /// </summary>
    public class DateTimeUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeUpDown)d).ShowValue()));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            nameof(Format), typeof(DateTimeFormat), typeof(DateTimeUpDown),
            new PropertyMetadata(DateTimeFormat.FullDateTime, (d, e) => ((DateTimeUpDown)d).ShowValue()));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            nameof(FormatString), typeof(string), typeof(DateTimeUpDown),
            new PropertyMetadata(null, (d, e) => ((DateTimeUpDown)d).ShowValue()));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private string Pattern
        {
            get
            {
                DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
                switch (Format)
                {
                    case DateTimeFormat.LongDate: return info.LongDatePattern;
                    case DateTimeFormat.LongTime: return info.LongTimePattern;
                    case DateTimeFormat.ShortDate: return info.ShortDatePattern;
                    case DateTimeFormat.ShortTime: return info.ShortTimePattern;
                    case DateTimeFormat.Custom: return string.IsNullOrEmpty(FormatString) ? info.FullDateTimePattern : FormatString;
                    default: return info.FullDateTimePattern;
                }
            }
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Pattern) : string.Empty;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (DateTime.TryParseExact(Text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime typed))
            {
                DateTime old = Value ?? DateTime.Today;
                // a time-only pattern keeps the date the value had
                Value = Format == DateTimeFormat.ShortTime || Format == DateTimeFormat.LongTime || (Format == DateTimeFormat.Custom && !Pattern.Contains('d'))
                    ? old.Date + typed.TimeOfDay : typed;
            }
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Steps a minute whenever the pattern has minutes, else a day, wherever the caret
                // is; the Xceed control steps the date or time part under the caret.
                bool minutes = Pattern.Contains('m');
                int step = e.Key == Key.Up ? 1 : -1;
                DateTime now = Value ?? DateTime.Now;
                Value = minutes ? now.AddMinutes(step) : now.AddDays(step);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
