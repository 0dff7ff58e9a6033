using System;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LinearLayout = Android.Widget.LinearLayout;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.CustomControls.CustomListPicker), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.CustomListPickerRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for a picker control with multiple lines.
    /// The cancel button is saved on the custom element.
    /// </summary>
    public class CustomListPickerRenderer : PickerRenderer
    {
        #region Instances

        /// <summary>
        /// The alert dialog.
        /// </summary>
        private Android.App.AlertDialog _dialog;

        /// <summary>
        /// The associated custom picker.
        /// </summary>
        private CustomListPicker customPicker;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomListPickerRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomListPickerRenderer(Context context)
            : base(context)
        {
        }

        #region Properties

        /// <summary>
        /// Gets the element controller.
        /// </summary>
        /// <value>
        /// The element controller.
        /// </value>
        private IElementController ElementController => Element;

        #endregion

        #region Methods

        /// <summary>
        /// Called when the element is changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
                Control.Background = null;
            if (e.NewElement == null || e.OldElement != null)
                return;
            this.customPicker = e.NewElement as CustomListPicker;
            Control.Click += Control_Click;
        }

        /// <summary>
        /// Handles the event, when the control was clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Control_Click(object sender, EventArgs e)
        {
            var model = Element;
            if (_dialog != null)
                return;
            var picker = new NumberPicker(Context);
            if (model.Items != null && model.Items.Any())
            {
                picker.MaxValue = model.Items.Count - 1;
                picker.MinValue = 0;
                picker.SetDisplayedValues(model.Items.ToArray());
                picker.WrapSelectorWheel = false;
                picker.DescendantFocusability = DescendantFocusability.BlockDescendants;
                picker.Value = model.SelectedIndex;
            }

            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.AddView(picker);
            ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            var builder = new Android.App.AlertDialog.Builder(Context);
            builder.SetView(layout);
            builder.SetTitle(model.Title ?? "");
            builder.SetNegativeButton(customPicker.CancelButtonText ?? "Cancel", (s, a) =>
            {
                ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                this._dialog = null;
            });
            builder.SetPositiveButton(customPicker.DoneButtonText ?? "Accept", (s, a) =>
            {
                ElementController.SetValueFromRenderer(Picker.SelectedIndexProperty, picker.Value);

                if (Element != null)
                {
                    if (model.Items.Count > 0 && Element.SelectedIndex >= 0)
                        Control.Text = model.Items[Element.SelectedIndex];
                    ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                }

                this._dialog = null;
            });
            _dialog = builder.Create();
            _dialog.DismissEvent += (dSender, dArgs) =>
            {
                ElementController?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                _dialog?.Dispose();
                _dialog = null;
            };
            _dialog.Show();
        }

        #endregion
    }
}
