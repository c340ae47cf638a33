// Stand-in for Firebase (Xamarin.Firebase.Common): FirebaseApp.InitializeApp as 010 calls it.
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            return Instance ?? (Instance = new FirebaseApp());
        }
    }
}
