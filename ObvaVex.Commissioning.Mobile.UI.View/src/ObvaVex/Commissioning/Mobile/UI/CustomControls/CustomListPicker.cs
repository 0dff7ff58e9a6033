using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// A picker whose platform list dialog shows the given cancel and done button texts.
    /// </summary>
    public class CustomListPicker : Picker
    {
        #region Bindable properties
        /// <summary>The bindable property of <see cref="CancelButtonText"/>.</summary>
        public static readonly BindableProperty CancelButtonTextProperty =
            BindableProperty.Create(nameof(CancelButtonText), typeof(string), typeof(CustomListPicker));

        /// <summary>The bindable property of <see cref="DoneButtonText"/>.</summary>
        public static readonly BindableProperty DoneButtonTextProperty =
            BindableProperty.Create(nameof(DoneButtonText), typeof(string), typeof(CustomListPicker));
        #endregion

        #region Properties
        /// <summary>Gets or sets the text of the cancel button.</summary>
        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        /// <summary>Gets or sets the text of the done button.</summary>
        public string DoneButtonText
        {
            get => (string)GetValue(DoneButtonTextProperty);
            set => SetValue(DoneButtonTextProperty, value);
        }
        #endregion
    }
}
