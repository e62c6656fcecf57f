using System.Globalization;

// XAML finds the behaviour as local:NumericEntryBehavior (clr-namespace SalesPortal.MAUI); a generated line
// template imports SalesPortal.MAUI.Behaviors, which holds nothing else.
namespace SalesPortal.MAUI.Behaviors { }

namespace SalesPortal.MAUI
{
    /// <summary>
    /// Keeps an entry to a number a person can mean: digits, at most one decimal point (none when
    /// <see cref="AllowDecimal"/> is off), no more than <see cref="MaxDecimalPlaces"/> decimals and not above
    /// <see cref="Maximum"/>. A keystroke that would break this is undone.
    /// </summary>
    public class NumericEntryBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaxDecimalPlacesProperty =
            BindableProperty.Create(nameof(MaxDecimalPlaces), typeof(int), typeof(NumericEntryBehavior), 2);
        public static readonly BindableProperty AllowDecimalProperty =
            BindableProperty.Create(nameof(AllowDecimal), typeof(bool), typeof(NumericEntryBehavior), true);
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericEntryBehavior));

        public int MaxDecimalPlaces { get => (int)GetValue(MaxDecimalPlacesProperty)!; set => SetValue(MaxDecimalPlacesProperty, value); }
        public bool AllowDecimal { get => (bool)GetValue(AllowDecimalProperty)!; set => SetValue(AllowDecimalProperty, value); }
        public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry && !IsAcceptable(e.NewTextValue))
                entry.Text = e.OldTextValue;
        }

        private bool IsAcceptable(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            var point = text.IndexOf('.');
            if (point >= 0 && (!AllowDecimal || text.Length - point - 1 > MaxDecimalPlaces || text.IndexOf('.', point + 1) >= 0))
                return false;
            if (text.Any(c => c != '.' && !char.IsAsciiDigit(c)))
                return false;
            return Maximum is not { } max || text == "." || double.Parse(text, CultureInfo.InvariantCulture) <= max;
        }
    }
}
