// Stands in for the renderers of Xamarin.Forms.Platform.Android (not served): a renderer holds its
// Forms element and the native view made for it (views that are never drawn: the phone stand-in shows
// the Forms elements as text), and tells its subclasses when the element or its properties change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The renderer of an element.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>Event data of an element change.</summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>The renderers of the elements.</summary>
    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static readonly Lazy<ILookup<Type, Type>> exported = new Lazy<ILookup<Type, Type>>(() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()).ToLookup(e => e.Handler, e => e.Target));
        private static readonly Dictionary<Type, Type> defaults = new Dictionary<Type, Type>
        {
            { typeof(Button), typeof(ButtonRenderer) },
            { typeof(Entry), typeof(EntryRenderer) },
            { typeof(Picker), typeof(PickerRenderer) },
            { typeof(Image), typeof(ImageRenderer) },
            { typeof(WebView), typeof(WebViewRenderer) },
            { typeof(FlyoutPage), typeof(FlyoutPageRenderer) },
            { typeof(NavigationPage), typeof(AppCompat.NavigationPageRenderer) },
        };

        /// <summary>Gets the renderer of an element, made as the platform makes it the first time: the renderer exported
        /// for its type (or the nearest base type), else the platform's own, else a plain one.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            if (bindable == null)
                return null;
            lock (renderers)
            {
                if (renderers.TryGetValue(bindable, out IVisualElementRenderer renderer))
                    return renderer;
                Type type = bindable.GetType();
                while (exported.Value[type].LastOrDefault() == null && !defaults.ContainsKey(type) && type != typeof(VisualElement))
                    type = type.BaseType;
                Type rendererType = exported.Value[type].LastOrDefault() ?? (defaults.TryGetValue(type, out Type known) ? known : typeof(DefaultRenderer));
                renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, (Context)Xamarin.Essentials.Platform.CurrentActivity ?? global::Android.App.Application.Context);
                renderer.SetElement(bindable);
                return renderer;
            }
        }

        internal static void SetRenderer(VisualElement bindable, IVisualElementRenderer renderer) => renderers.AddOrUpdate(bindable, renderer);
    }

    /// <summary>Forms colors as Android colors.</summary>
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }

    /// <summary>Renders an element.</summary>
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public global::Android.Views.View View => this;

        /// <summary>Renders <paramref name="element"/>.</summary>
        public void SetElement(VisualElement element)
        {
            TElement old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            Platform.SetRenderer(element, this);
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    /// <summary>Renders an element with no renderer of its own.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    /// <summary>Renders a view as a native view.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            RemoveAllViews();
            Control = control;
            AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && CreateNativeControl() is TNativeView control)
                SetNativeControl(control);
            base.OnElementChanged(e);
        }

        /// <summary>Makes the native view (null: the subclass sets it).</summary>
        protected virtual TNativeView CreateNativeControl() => null;
    }

    /// <summary>A picker as an edit text that opens the list.</summary>
    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.SelectedItem?.ToString() };
    }

    /// <summary>An entry as an edit text.</summary>
    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.Text };
    }

    /// <summary>An image as an image view.</summary>
    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.ImageView CreateNativeControl() => new global::Android.Widget.ImageView(Context);
    }

    /// <summary>A web view as a native web view.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    /// <summary>A flyout page as a drawer layout: the drawer is open while the flyout is presented.</summary>
    public class FlyoutPageRenderer : global::AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer
    {
        public FlyoutPageRenderer(Context context) : base(context) { }

        public VisualElement Element { get; private set; }

        public global::Android.Views.View View => this;

        public void SetElement(VisualElement element)
        {
            Element = element;
            Platform.SetRenderer(element, this);
        }
    }

    /// <summary>A button as a native button.</summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context) { Text = Element.Text };
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A master-detail page as a drawer layout.</summary>
    public class MasterDetailPageRenderer : FlyoutPageRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context) { }
    }

    /// <summary>A navigation page with the app bar.</summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context) { }
    }
}
