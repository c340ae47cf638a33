/*
 * A tappable content view that can act as a checkbox when made selectable, or show a progress
 * image otherwise. The constructor subscribes OnSelected through Clicked, so a tap recognizer is
 * attached from construction. Taps, and calls to OnButtonClicked, raise OnClicked, and OnSelected
 * flips the selection visuals.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailedButton : ContentView
	{
		public bool isSelectable;
		public bool isSelected = false;
		public Label ButtonText
		{
			get { return buttonText; }
		}

		public event EventHandler OnClicked;

		public void OnButtonClicked()
		{
			// Raises OnClicked with null event args, so handlers such as OnSelected must not
			// depend on e.
			OnClicked?.Invoke(this, null);
		}

		TapGestureRecognizer tapGestureRecognizer;
		public event EventHandler Clicked
		{
			// The first added handler creates one tap recognizer that forwards taps to OnClicked;
			// later additions reuse it.
			add
			{
				lock (this)
				{
					OnClicked += value;

					if (tapGestureRecognizer == null)
					{
						tapGestureRecognizer = new TapGestureRecognizer();
						tapGestureRecognizer.Tapped += (s, e) => { OnClicked?.Invoke(s, e); };
						GestureRecognizers.Add(tapGestureRecognizer);
					}
				}
			}
			remove
			{
				lock (this)
				{
					OnClicked -= value;

					// Once no handlers remain, every gesture recognizer on the view is cleared,
					// not only the one created here.
					if (OnClicked == null)
					{
						GestureRecognizers.Clear();
						tapGestureRecognizer = null;
					}
				}
			}
		}
		public DetailedButton()
		{
			InitializeComponent();

			Clicked += OnSelected;
		}

		/// <summary>
		/// Both branches reset isSelected to false, so toggling always starts unselected.
		/// </summary>
		public void ToggleSelectable(bool value)
		{
			isSelectable = value;
			if (value)
			{
				isSelected = false;
				ProgressImage.IsVisible = false;
				CheckBoxEmptyImage.IsVisible = !isSelected;
				CheckBoxFilledImage.IsVisible = isSelected;
				DetailButtonBackground.BackgroundColor = isSelected ? Color.FromHex("#33F5A31F") : Color.White;
			}
			else
			{
				isSelected = false;
				ProgressImage.IsVisible = true;
				CheckBoxEmptyImage.IsVisible = false;
				CheckBoxFilledImage.IsVisible = false;
				DetailButtonBackground.BackgroundColor = Color.White;
			}
		}

		public void OnSelected(object sender, EventArgs e)
		{
			if (isSelectable)
			{
				// Example: false becomes true, showing the filled box and tinted background; the
				// next tap returns to the empty box and white.
				isSelected = !isSelected;
				CheckBoxEmptyImage.IsVisible = !isSelected;
				CheckBoxFilledImage.IsVisible = isSelected;
				DetailButtonBackground.BackgroundColor = isSelected ? Color.FromHex("#33F5A31F") : Color.White;
			}
				
		}

		public void SetProperties(string name)
		{
			ButtonText.Text = name;
		}
	}
}
