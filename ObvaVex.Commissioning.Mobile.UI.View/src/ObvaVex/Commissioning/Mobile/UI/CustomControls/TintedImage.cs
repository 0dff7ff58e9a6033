using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// An image whose icon the platform renderer tints with <see cref="TintColor"/>.
    /// </summary>
    public class TintedImage : Image
    {
        /// <summary>The bindable property of <see cref="TintColor"/>.</summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Default);

        /// <summary>Gets or sets the tint color.</summary>
        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
