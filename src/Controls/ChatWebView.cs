/*
 * A web view that exposes a bindable property holding a JavaScript-evaluating delegate. The
 * binding defaults to OneWayToSource, so a delegate assigned to EvaluateJavascript on the control
 * is copied out to the bound view-model property.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class ChatWebView : WebView
    {
        public static BindableProperty EvaluateJavascriptProperty = BindableProperty.Create(
            propertyName: nameof(EvaluateJavascript),
            returnType: typeof(Func<string, Task<string>>),
            declaringType: typeof(ChatWebView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWayToSource,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        /// <summary>
        /// Reads and writes go through the bindable property, so bindings see each change.
        /// </summary>
        public Func<string, Task<string>> EvaluateJavascript
        {
            get => (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty);
            set => SetValue(EvaluateJavascriptProperty, value);
        }
    }
}
