/*
 * Subclasses the Xamarin.Forms Editor without adding behaviour; the constructor is empty.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
