/*
 * XAML markup extension that yields a one-way binding to Translator.Instance's indexer, using Text
 * as the key. For example, Text "Save" binds the path "[Save]".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Extensions.Markup
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        /// <summary>
        /// The non-generic entry point forwards to the typed overload, so both return the same kind
        /// of binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (this as IMarkupExtension<BindingBase>).ProvideValue(serviceProvider);
        }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding()
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = Translator.Instance
            };
        }
    }
}
