// Stand-in for Firebase (Xamarin.Firebase.Common): FirebaseApp.InitializeApp as 010 calls it.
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
