/*
 * Holds the course item for an offline web view. If the item has a player configuration,
 * construction updates that file on the device; with no item, Item stays null.
 */
using MilaTor.Models;
using Xamarin.Forms;
using MilaTor.Scripts;

namespace MilaTor.ViewModels
{
    public class OfflineWebViewModel : BaseViewModel
    {
        public CourseItem Item { get; set; }
        public OfflineWebViewModel(CourseItem item = null)
        {
            if (item != null)
            {
                Item = item;

                if (!string.IsNullOrEmpty(item.PlayerConfiguration))
                {
                    OfflineFileService.UpdatePlayerConfigurationFileOnDevice(item);
                }
            }
        }
    }
}
