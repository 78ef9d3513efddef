using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Behaviors
{
    /// <summary>
    /// Checks on every text change whether the entry holds a well-formed e-mail address; the page
    /// binds to IsValid.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The pattern requires exactly one @, no whitespace anywhere, and at least one dot with
        /// characters on both sides somewhere after the @.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set => SetValue(IsValidPropertyKey, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            // Unsubscribed in OnDetachingFrom, so a detached Entry no longer updates IsValid.
            bindable.TextChanged += OnTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = e.NewTextValue != null && EmailRegex.IsMatch(e.NewTextValue.Trim());
        }
    }
}
