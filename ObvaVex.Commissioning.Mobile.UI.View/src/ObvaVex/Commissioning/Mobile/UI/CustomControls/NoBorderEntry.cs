using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// An entry drawn without its underline (the border is left to the renderer, so here it is a plain <see cref="Entry"/>).
    /// </summary>
    public class NoBorderEntry : Entry
    {
        /// <summary>Colour of the placeholder text.</summary>
        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(NoBorderEntry), Color.Default);

        /// <summary>Gets or sets the colour of the placeholder text.</summary>
        public Color PlaceholderTextColor
        {
            get => (Color)GetValue(PlaceholderTextColorProperty);
            set => SetValue(PlaceholderTextColorProperty, value);
        }
    }
}
