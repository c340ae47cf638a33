/*
 * Subclasses the Xamarin.Forms Entry without adding behaviour; the constructor is empty.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
