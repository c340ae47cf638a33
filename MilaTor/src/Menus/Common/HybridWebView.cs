/*
 * A WebView with a bindable Uri string and one replaceable string callback. RegisterAction stores
 * the callback and replaces any earlier one, InvokeAction passes data to it, and Cleanup drops it
 * so that later invocations do nothing.
 */
using System;
using Xamarin.Forms;

namespace MilaTor.Menus.Common {
    public class HybridWebView : WebView {
        Action<string> action;

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
                                         propertyName: "Uri",
                                         returnType: typeof(string),
                                         declaringType: typeof(HybridWebView),
                                         defaultValue: default(string));

        public string Uri {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void RegisterAction(Action<string> callback) {
            action = callback;
        }

        public void Cleanup() {
            action = null;
        }

        public void InvokeAction(string data) {
            // With null data or no registered callback, the call returns quietly instead of
            // throwing.
            if (action == null || data == null) {
                return;
            }
            action.Invoke(data);
        }
    }
}
