/*
 * Edits one parameter value in a popup. Depending on the view model, the popup shows a numeric
 * entry driven by an on-screen keypad, a text entry, a switch for booleans, a two-step
 * date-then-time picker, or a set of day/hour/minute/second/millisecond fields for durations. The
 * view checks typed text with ParametersHelpers.IsValidValueForVariable and keeps the error text
 * in the view model. The anyButtonPressed flag lets the first keypad digit replace the shown
 * value. OK writes the value back through SetVariableFromView unless the parameter is read-only.
 * OK and Cancel both close the page and then set the view model's ManualResetEvent to release a
 * waiting caller.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Targeting;
using Resx = ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	/// <summary>
	/// Implements a view for an CustomParameterDialog. See: https://github.com/rotorgames/Rg.Plugins.Popup
	/// </summary>
	public partial class CustomParameterDialogView : PopupPage
	{
		#region Private variables

		/// <summary>
		/// Boleean variable to know if any button has been pressed
		/// </summary>
		private bool anyButtonPressed;

		/// <summary>
		/// Default line spacing of <see cref="Description"/>
		/// </summary>
		private readonly double defaultLineSpacing = 1.5d;

		#endregion

		#region Properties
		public CustomParameterDialogViewModel ViewModel => this.BindingContext as CustomParameterDialogViewModel;

		#endregion

		#region Constructor
		/// <summary>
		/// The dialog is at most 300 units wide, or narrower on a smaller main page. The
		/// description scroll grows up to about five lines: with FontSize 14 its cap is (14 + 1.5 *
		/// 2) * 5 = 85, and shorter text keeps its own height.
		/// </summary>
		public CustomParameterDialogView()
		{
			InitializeComponent();
			this.Dialog.WidthRequest = System.Math.Min(Application.Current.MainPage.Width, 300);
			this.DescriptionScroll.SizeChanged += (sender, e) => this.DescriptionScroll.HeightRequest = System.Math.Min(((ScrollView)sender).Height, (this.Description.FontSize + defaultLineSpacing * 2) * 5);

			// On iOS the switch is drawn at its normal scale. Other platforms keep whatever scale
			// the layout sets.
			if (Device.RuntimePlatform == Device.iOS)
			{
				Switch.Scale = 1.0d;
			}

		}
		#endregion

		#region Resize
		/// <summary>
		/// An editable parameter collapses column 0 of the button grid, and a read-only one
		/// collapses column 1. The switch is on only for a BOOL whose current value parses without
		/// error (ParseAndConvertValue returns null) and is true. ForceLayout then applies the
		/// changed column widths.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (ViewModel != null)
			{
				if (ViewModel.IsNotReadOnly)
				{
					this.buttonsGrid.ColumnDefinitions[0].Width = new GridLength(0);
				}
				else
				{
					this.buttonsGrid.ColumnDefinitions[1].Width = new GridLength(0);
				}

				// the switch of a BOOL shows its value ("1"/"0", or "true"/"false") and sets it back as "1"/"0"
				this.Switch.IsToggled = ViewModel.IsBool && ViewModel.Parameter.ParseAndConvertValue(ViewModel.Value, false, out ValueUnion value) == null && value.BOOL;

				this.ForceLayout();
			}
		}
		#endregion

		#region Grease Numbers Emulation

		/// <summary>
		/// Validates the Value entry if it exists, or else the ValueText entry. The error message
		/// goes to the view model, and ErrorExists is true only for a non-blank message. If neither
		/// entry exists, any old error is cleared.
		/// </summary>
		private void Value_TextChanged(object sender, TextChangedEventArgs e)
		{
			var viewModel = this.BindingContext as CustomParameterDialogViewModel;
			if (this.Value != null)
			{
				_ = ParametersHelpers.IsValidValueForVariable(viewModel.Parameter, this.Value.Text, true, out string error);
				viewModel.Error = error;
				viewModel.ErrorExists = !string.IsNullOrWhiteSpace(error);
			}
			else if (this.ValueText != null)
			{
				_ = ParametersHelpers.IsValidValueForVariable(viewModel.Parameter, this.ValueText.Text, true, out string error);
				viewModel.Error = error;
				viewModel.ErrorExists = !string.IsNullOrWhiteSpace(error);
			}
			else
			{
				viewModel.Error = string.Empty;
				viewModel.ErrorExists = false;
			}
		}

		/// <summary>
		/// Drops the last character, so "12.5" becomes "12." and empty text stays empty. It also
		/// marks the keypad as used, so the next digit is appended instead of replacing the text.
		/// </summary>
		private void ButtonDeleteKeyboard_Click(object sender, System.EventArgs e)
		{
			this.anyButtonPressed = true;
			var originalText = this.Value.Text ?? string.Empty;
			var deletedText = originalText;
			if (originalText.Count() == 0)
			{
				deletedText = string.Empty;
			}
			else
			{
				deletedText = deletedText.Substring(0, originalText.Length > 0 ? originalText.Length - 1 : 0);
			}
			this.Value.Text = deletedText;
		}

		/// <summary>
		/// Toggles a leading minus: "5" becomes "-5", "-5" becomes "5", and empty text becomes "-".
		/// </summary>
		private void ButtonPlusNegativeKeyboard_Click(object sender, System.EventArgs e)
		{
			this.anyButtonPressed = true;
			var originalText = this.Value.Text ?? string.Empty;
			var changedText = originalText;
			if (originalText.Length > 0)
			{
				if (originalText[0] == '-')
				{
					changedText = originalText.Substring(1, this.Value.Text.Length - 1);
				}
				else
				{
					changedText = "-" + changedText;
				}
			}
			else
			{
				changedText = "-";
			}
			this.Value.Text = changedText;
		}

		/// <summary>
		/// Blank text becomes "0.", and a dot is added only when none is present: "12" becomes
		/// "12." while "1.2" stays as it is.
		/// </summary>
		private void ButtonDotKeyboard_Click(object sender, System.EventArgs e)
		{
			this.anyButtonPressed = true;
			var originalText = this.Value.Text ?? string.Empty;
			var changedText = originalText;

			if (string.IsNullOrWhiteSpace(originalText))
			{
				changedText = "0.";
			}
			else if (!originalText.Contains("."))
			{
				changedText += ".";
			}
			this.Value.Text = changedText;
		}

		/// <summary>
		/// Digit keys act only for numeric parameters. The first press after the dialog opens
		/// replaces the shown value. Later presses replace "0" or blank text, turn "-0" into "-"
		/// plus the digit, and otherwise append while the text is shorter than 7 characters. For
		/// example, "0" then "5" gives "5", and "1234567" then "8" stays unchanged.
		/// </summary>
		private void ButtonKeyboard_Click(object sender, System.EventArgs e)
		{
			var button = sender as Button;

			var viewModel = (BindingContext as CustomParameterDialogViewModel);

			if (viewModel.IsNumeric)
			{
				//If we press a button for first time we set it to the calue of the button, if not we join value and the pressed button
				if (!this.anyButtonPressed)
				{
					this.anyButtonPressed = true;
					this.Value.Text = button.Text;
				}
				else
				{
					var originalText = this.Value.Text ?? string.Empty;
					var changedText = originalText;

					if (string.IsNullOrWhiteSpace(this.Value.Text) || (this.Value.Text == "0"))
					{
						changedText = button.Text;
					}
					else if (this.Value.Text == "-0")
					{
						changedText = "-" + button.Text;
					}
					else if (originalText.Length < 7)
					{
						changedText += button.Text;
					}

					// We don't allow enter more than 1 character with value 0
					if ((originalText == "0" || originalText == "-0") && button.Text == "0")
					{
						return;
					}


					this.Value.Text = changedText;
				}
			}

		}

		/// <summary>
		/// The switch always writes the value as "1" or "0", whatever form it was read in.
		/// </summary>
		private void Switch_Toggled(object sender, ToggledEventArgs e) => this.ViewModel.Value = e.Value ? "1" : "0";

		#endregion

		#region Button Events

		/// <summary>
		/// A read-only parameter just closes. Other values are checked unless they are a date, a
		/// date-time, a multistate, or have no Value entry; invalid text keeps the dialog open, and
		/// the error is shown only if the view model's Error is not null. For a date-time, the
		/// first OK (while the button text is not Ok) moves from the date step to the time step
		/// instead of saving. The value is saved before the page closes and the caller is released.
		/// </summary>
		private async void Ok_Clicked(object sender, System.EventArgs args)
		{
			var viewModel = BindingContext as CustomParameterDialogViewModel;

			if (viewModel.IsReadOnly)
			{
				//Close Popup
				if (PopupNavigation.Instance.PopupStack.Contains(this))
				{
					await PopupNavigation.Instance.RemovePageAsync(this, true);
				}

				//Call Free Blocking
				ViewModel?.ManualResetEvent?.Set();
				return;
			}

			if (!viewModel.IsDateTime && !viewModel.IsDate && !viewModel.MultistateService.HasMultistate(viewModel.Parameter.Name) &&
				this.Value != null && !ParametersHelpers.IsValidValueForVariable(viewModel.Parameter, this.Value.Text, true, out string error))
			{
				if (viewModel.Error != null)
				{
					viewModel.Error = error;
				}

				return;
			}

			if (viewModel.IsDateTime && viewModel.OkButtonText != Resx.ApplicaStrings.Ok)
			{
				viewModel.IsDate = false;
				viewModel.IsTime = true;
				viewModel.CancelButtonText = Resx.ApplicaStrings.Back;
				viewModel.OkButtonText = Resx.ApplicaStrings.Ok;
				return;
			}

			//Set value to Variable
			if (viewModel.IsNotReadOnly)
			{
				viewModel.SetVariableFromView();
			}

			//Close Popup
			if (PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await PopupNavigation.Instance.RemovePageAsync(this, true);
			}

			//Call Free Blocking
			ViewModel?.ManualResetEvent?.Set();
		}

		/// <summary>
		/// On the time step of a date-time, where the cancel text is Back, Cancel returns to the
		/// date step and relabels the buttons. Otherwise the dialog closes without saving anything
		/// and releases the caller.
		/// </summary>
		private async void Cancel_Clicked(object sender, System.EventArgs args)
		{
			var viewModel = BindingContext as CustomParameterDialogViewModel;

			if (viewModel.IsDateTime && viewModel.CancelButtonText != Resx.ApplicaStrings.Cancel)
			{
				viewModel.IsDate = true;
				viewModel.IsTime = false;
				viewModel.CancelButtonText = Resx.ApplicaStrings.Cancel;
				viewModel.OkButtonText = Resx.ApplicaStrings.Next;
				return;
			}

			//Close Popup
			if (PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await PopupNavigation.Instance.RemovePageAsync(this, true);
			}

			//Call Free Blocking
			ViewModel?.ManualResetEvent?.Set();
		}
		#endregion

		#region Duration
		/// <summary>
		/// When a duration field loses focus, its text is padded with zeros: days and milliseconds
		/// to three digits, hours, minutes and seconds to two. Text that is not an integer or
		/// contains '-' falls back to that part of the parameter's stored TIME value. For example,
		/// a day of "7" becomes "007", a millisecond of "45" becomes "045", and an empty hour with
		/// a stored value of 1:30 becomes "01". Numbers wider than the padding are kept as typed.
		/// </summary>
		private void ValueDuration_Unfocused(object sender, FocusEventArgs e)
		{
			var ts = System.TimeSpan.FromMilliseconds(ViewModel.Parameter.ValueUnion.Value.TIME.TotalMilliseconds);
			var item = sender as NoBorderEntry;

			if (item == this.ValueDay)
			{
				if (this.ValueDay == null || !int.TryParse(this.ValueDay.Text, out var day) || this.ValueDay.Text.Contains('-'))
				{
					this.ViewModel.Day = ts.Days < 10 ? $"00{ts.Days}" : ts.Days < 100 ? $"0{ts.Days}" : $"{ts.Days}";
				}
				else
				{
					this.ViewModel.Day = day < 10 ? $"00{day}" : day < 100 ? $"0{day}" : $"{day}";
				}

				return;
			}
			if (item == this.ValueHour)
			{
				if (this.ValueHour == null || !int.TryParse(this.ValueHour.Text, out var hour) || this.ValueHour.Text.Contains('-'))
				{
					this.ViewModel.Hour = ts.Hours < 10 ? $"0{ts.Hours}" : $"{ts.Hours}";
				}
				else
				{

					this.ViewModel.Hour = hour < 10 ? $"0{hour}" : $"{hour}";
				}

				return;
			}
			if (item == this.ValueMinute)
			{
				if (this.ValueMinute == null || !int.TryParse(this.ValueMinute.Text, out var min) || this.ValueMinute.Text.Contains('-'))
				{
					this.ViewModel.Minute = ts.Minutes < 10 ? $"0{ts.Minutes}" : $"{ts.Minutes}";
				}
				else
				{
					this.ViewModel.Minute = min < 10 ? $"0{min}" : $"{min}";
				}

				return;
			}
			if (item == this.ValueSecond)
			{
				if (this.ValueSecond == null || !int.TryParse(this.ValueSecond.Text, out var sec) || this.ValueSecond.Text.Contains('-'))
				{
					this.ViewModel.Second = ts.Seconds < 10 ? $"0{ts.Seconds}" : $"{ts.Seconds}";
				}
				else
				{
					this.ViewModel.Second = sec < 10 ? $"0{sec}" : $"{sec}";
				}

				return;
			}
			if (item == this.ValueMillisecond)
			{
				if (this.ValueMillisecond == null || !int.TryParse(this.ValueMillisecond.Text, out var msec) || this.ValueMillisecond.Text.Contains('-'))
				{
					this.ViewModel.Millisecond = ts.Milliseconds < 10 ? $"00{ts.Milliseconds}" : ts.Milliseconds < 100 ? $"0{ts.Milliseconds}" : $"{ts.Milliseconds}";
				}
				else
				{
					this.ViewModel.Millisecond = msec < 10 ? $"00{msec}" : msec < 100 ? $"0{msec}" : $"{msec}";
				}
			}
		}

		/// <summary>
		/// Clears the focused field so the user types a new number. If the user leaves the field
		/// empty, the unfocus handler puts back the stored part of the value.
		/// </summary>
		private void ValueDuration_Focused(object sender, FocusEventArgs e)
		{
			if (this.ValueDay.IsFocused)
			{
				this.ValueDay.Text = string.Empty;
				return;
			}

			if (this.ValueHour.IsFocused)
			{
				this.ValueHour.Text = string.Empty;
				return;
			}

			if (this.ValueMinute.IsFocused)
			{
				this.ValueMinute.Text = string.Empty;
				return;
			}

			if (this.ValueSecond.IsFocused)
			{
				this.ValueSecond.Text = string.Empty;
				return;
			}

			if (this.ValueMillisecond.IsFocused)
			{
				this.ValueMillisecond.Text = string.Empty;
				return;
			}
		}
		#endregion
	}
}
