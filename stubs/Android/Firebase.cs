// Stand-in for Firebase (Xamarin.Firebase.Common): FirebaseApp.InitializeApp as MilaTor.Droid calls it.
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            return new FirebaseApp();
        }
    }
}
