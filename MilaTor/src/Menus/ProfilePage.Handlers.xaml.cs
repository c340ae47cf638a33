/*
 * Validates the profile page's username and password fields and shows the result through colours
 * and button state. The text-changed handlers turn the change buttons on or off based on field
 * lengths. Once a password field's length is back in range, they also clear its alert colouring.
 * CheckForPasswordErrors recolours the current and new password fields and returns a code for the
 * first problem it finds. The alert state is shared between these methods through the AlertDark
 * placeholder colour.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MilaTor.Scripts;

namespace MilaTor.Menus {

  public partial class ProfilePage : ExtendedContentPage {

    /// <summary>
    /// Checks in a fixed order and stops at the first failure: not authenticated returns 0,
    /// differing new passwords return 1, a length outside 6 to 16 returns 2, and no problem returns
    /// -1. Each stage that passes resets its fields to the normal colours. When an earlier stage
    /// fails, fields from later stages keep whatever colours they already had.
    /// </summary>
    private int CheckForPasswordErrors (bool isAuthenticated)
    {

      // CURRENT PASSWORD PLACEHOLDER NUM
      if (isAuthenticated == false) {
        // The AlertDark placeholder colour set here is the marker OnTextChanged later tests to
        // know that this field is in the alert state.
        CurrentPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
        CurrentPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
        CurrentPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
        CurrentPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
        return 0;
      } else {
        CurrentPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
        CurrentPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
        CurrentPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
        CurrentPasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
      }

      //  PASSWORD PLACEHOLDER NUM
      if (PasswordEntry1.Text != PasswordEntry2.Text) {
        PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
        PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
        PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
        PasswordEntry1.TextColor = App.ColorDictionary[AppColor.AlertDark];

        PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
        PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
        PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
        PasswordEntry2.TextColor = App.ColorDictionary[AppColor.AlertDark];
        return 1;
      } else {
        // Only the first entry's length is checked, because reaching this branch means both texts
        // are equal. For example, "abc" in both entries has length 3, below 6, so both fields turn
        // red and 2 is returned.
        if (PasswordEntry1.Text.Length < 6 || PasswordEntry1.Text.Length > 16) {
          PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
          PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
          PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
          PasswordEntry1.TextColor = App.ColorDictionary[AppColor.AlertDark];

          PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
          PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
          PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
          PasswordEntry2.TextColor = App.ColorDictionary[AppColor.AlertDark];
          return 2;
        } else {
          PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
          PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
          PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
          PasswordEntry1.TextColor = App.ColorDictionary[AppColor.TextPrimary];

          PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
          PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
          PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
          PasswordEntry2.TextColor = App.ColorDictionary[AppColor.TextPrimary];
          return -1;
        }
      }
    }

    //
    //  Button Event to dismiss the notification card
    //  - sets to default states
    //
    private void CardButton1Clicked (object sender, EventArgs e)
    {
      // The null check makes a click do nothing when no card is shown, and clearing the reference
      // below makes a repeated click do nothing too.
      if (notificationCard != null) {
        // Dismissing puts the password button back in its disabled, half-transparent state, so the
        // user must edit a password field again before OnTextChanged re-enables it.
        changePasswordButton.IsEnabled = false;
        changePasswordButton.Opacity = 0.5;

        this.FullLayout.Children.Remove(notificationCard);
        notificationCard = null;
      }
    }

    private void UsernameEntryChagned (object sender, TextChangedEventArgs e)
    {
      try {

        // Both entries must be 4 to 20 characters long, and their texts are not compared here. If
        // either Text is null, Length throws and the catch logs it, which leaves the button in its
        // previous state.
        if (UsernameEntry1.Text.Length >= 4 &&
            UsernameEntry1.Text.Length <= 20 &&
            UsernameEntry2.Text.Length >= 4 &&
            UsernameEntry2.Text.Length <= 20) {
              changeUsernameButton.IsEnabled = true;
        }
        else {
          changeUsernameButton.IsEnabled = false;
        }
      }
      catch (Exception exception) {
        System.Console.WriteLine("Exception Caught: " + exception.Message);
      }
    }

    //
    //  Password Entry Text change Handler - checks variuous text conditions
    //  - enables the ChangePasswordButton for simple inputs
    //
    private void OnTextChanged (object sender, TextChangedEventArgs e)
    {
      try {

        // A current password of 8 to 16 characters clears its alert colours and enables the
        // button. The new-password block below runs afterwards, and its result decides the final
        // button state.
        if (CurrentPasswordEntry.Text.Length >= 8 &&
            CurrentPasswordEntry.Text.Length <= 16) {
          if (CurrentPasswordEntry.PlaceholderColor == App.ColorDictionary[AppColor.AlertDark]) {
            CurrentPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
            CurrentPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
            CurrentPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
            CurrentPasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
          }

          changePasswordButton.IsEnabled = true;
          changePasswordButton.Opacity = 1;
        }

        // Each new-password entry's alert colours are cleared only if its placeholder still shows
        // AlertDark, the marker set by CheckForPasswordErrors.
        if (PasswordEntry1.Text.Length >= 8 &&
            PasswordEntry1.Text.Length <= 16 &&
            PasswordEntry2.Text.Length >= 8 &&
            PasswordEntry2.Text.Length <= 16) {

          if (PasswordEntry1.PlaceholderColor == App.ColorDictionary[AppColor.AlertDark]) {
            PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
            PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
            PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
            PasswordEntry1.TextColor = App.ColorDictionary[AppColor.TextPrimary];
          }

          if (PasswordEntry2.PlaceholderColor == App.ColorDictionary[AppColor.AlertDark]) {
            PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
            PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
            PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
            PasswordEntry2.TextColor = App.ColorDictionary[AppColor.TextPrimary];
          }

          changePasswordButton.IsEnabled = true;
          changePasswordButton.Opacity = 1;
        }
        else {
          // Opacity 0.5 together with IsEnabled false is the disabled look used for this button
          // throughout the file.
          changePasswordButton.IsEnabled = false;
          changePasswordButton.Opacity = 0.5;
        } 
      }
      catch (Exception exception) {
        // Exceptions, such as one from a null Text, are only logged to the console, and the
        // colours and button state set before the failure remain.
        System.Console.WriteLine("Exception Caught: " + exception.Message);
      }
    }
    protected override bool OnBackButtonPressed ()
    {
      // The page is popped only when there is a page below it. Returning true then stops the
      // platform from popping a second page. On the root page, returning true consumes the back
      // press.
      if (this.Navigation.NavigationStack.Count > 1) {
        // PopAsync is not awaited, so the method returns without waiting for the pop to complete.
        this.Navigation.PopAsync();
        return true;
      }
      return true;
    }
  }
}
