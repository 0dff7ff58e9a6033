using System;
using Android.App;
using Android.Content;
using Android.Widget;
using ObvaVex.Commissioning.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TimePicker = Xamarin.Forms.TimePicker;
using View = Android.Views.View;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for a time picker control.
    /// </summary>
    public class CustomTimePickerRenderer : ViewRenderer<TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTimePickerRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomTimePickerRenderer(Context context)
            : base(context)
        {
        }

        #region Instances

        /// <summary>
        /// The android time picker.
        /// </summary>
        TimePickerDialog dialog;

        /// <summary>
        /// The current time.
        /// </summary>
        DateTime currentDateTime;

        #endregion

        #region Methods

        /// <summary>
        /// Determines when the xamarin forms class has been changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            if (Control == null)
            {
                SetNativeControl(new EditText(Xamarin.Essentials.Platform.CurrentActivity));
                Control.Click += this.Control_Click;
                Control.FocusChange += this.Control_FocusChange;
            }

            SetCurrentDateAndTextValue(e.NewElement.Time);
            Control.SetTextColor(Android.Graphics.Color.ParseColor("#3b4961"));
            Control.KeyListener = null;
        }

        /// <summary>
        /// Is called when a custom property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (!(sender is TimePicker timePicker))
                return;
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                this.SetCurrentDateAndTextValue(timePicker.Time);
        }

        /// <summary>
        /// Handles the event, when the focus has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Android.Views.View.FocusChangeEventArgs" /> instance containing the event data.</param>
        private void Control_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
                this.ShowTimePicker();
        }

        /// <summary>
        /// Handles the event, when the control was clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Control_Click(object sender, EventArgs e)
        {
            this.ShowTimePicker();
        }

        /// <summary>
        /// Shows the time picker.
        /// </summary>
        void ShowTimePicker()
        {
            if (this.dialog != null)
                this.dialog.Dispose();

            dialog = new TimePickerDialog(
                Xamarin.Essentials.Platform.CurrentActivity,
                this,
                currentDateTime.Hour,
                this.currentDateTime.Minute,
                CultureInfoExtensions.Is24Hrs(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture)
            );

            dialog.Show();
        }

        /// <summary>
        /// Is called when the time has been changed.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="hourOfDay">The hour of day.</param>
        /// <param name="minute">The minute.</param>
        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            var timeSpan = new TimeSpan(hourOfDay, minute, 0);
            this.Element.SetValue(TimePicker.TimeProperty, timeSpan);
            this.SetCurrentDateAndTextValue(timeSpan);
        }

        /// <summary>
        /// Sets the current time and the text value.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        private void SetCurrentDateAndTextValue(TimeSpan timeSpan)
        {
            this.currentDateTime = DateTime.MinValue + timeSpan;
            this.Control.Text = currentDateTime.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortTimePattern);
        }

        #endregion
    }
}
