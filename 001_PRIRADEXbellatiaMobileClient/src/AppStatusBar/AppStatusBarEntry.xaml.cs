/*
 * Shows bound text in a bound color, and on a tap either runs a supplied close command or, without
 * one, resets three shared state objects. The constructor points the inner element's bindings at
 * this view, so the XAML template reads these properties directly.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.AppStatusBar
{
    public partial class AppStatusBarEntry : ContentView
    {
        /// <summary>
        /// Defaults to an empty string; one-way bindings let values flow only from the source into
        /// the view.
        /// </summary>
        public static readonly BindableProperty TextValueProperty = BindableProperty.Create(nameof(TextValue), typeof(string), typeof(AppStatusBarEntry), string.Empty, BindingMode.OneWay);
        public static readonly BindableProperty TextColorValueProperty = BindableProperty.Create(nameof(TextColorValue), typeof(Color), typeof(AppStatusBarEntry), default(Color), BindingMode.OneWay);
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(AppStatusBarEntry), null, BindingMode.OneWay);

        public string TextValue
        {
            get => (string)GetValue(TextValueProperty);
            set => SetValue(TextValueProperty, value);
        }

        public Color TextColorValue
        {
            get => (Color)GetValue(TextColorValueProperty);
            set => SetValue(TextColorValueProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public AppStatusBarEntry()
        {
            InitializeComponent();
            // Binding only the inner element keeps the view's own BindingContext inherited, so
            // consumers' bindings still resolve against their page.
            cnvAppStatusBarEntry.BindingContext = this;
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // A supplied command replaces the default reset; it runs with a null parameter and
            // CanExecute is never checked.
            if (CloseCommand != null)
                CloseCommand.Execute(null);
            else
            {
                ApplicationState.Reset();
                CategorizationState.Reset();
                RemarkState.Reset();
            }
        }
    }
}
