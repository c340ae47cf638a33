/*
 * Inflates the layout a subclass names through LayoutResource and sets up the toolbar, if there is
 * one, as the support action bar with an up button. It then calls App.Initialize. Any exception
 * thrown during creation is written to the console and swallowed, including one from the base
 * call.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using MilaTor.Models;
using Newtonsoft.Json;
using System;

namespace MilaTor.Droid.Activities
{
    [Activity(Label = "BaseActivity")]
    public class BaseActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(LayoutResource);

                Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                // Layouts without a toolbar view skip the action-bar setup.
                if (Toolbar != null)
                {
                    SetSupportActionBar(Toolbar);
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetHomeButtonEnabled(true);
                }

                App.Initialize();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message ?? "");
            }
        }
        #region Fields

        public Toolbar Toolbar { get; set; }

        #endregion
        #region Properties

        /// <summary>
        /// Subclasses override this to give their layout id; the base returns 0.
        /// </summary>
        protected virtual int LayoutResource { get; }

        protected int ActionBarIcon
        {
            set => Toolbar?.SetNavigationIcon(value);
        }

        #endregion
    }
}
