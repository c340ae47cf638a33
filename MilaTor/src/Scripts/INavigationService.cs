using System.Threading.Tasks;
namespace MilaTor.Scripts
{
    public interface INavigationService
    {

        /// <summary>
        /// The key of the page shown now, out of the keys given to Configure.
        /// </summary>
        string CurrentPageKey { get; }

        /// <summary>
        /// Links a page key to a page type. A key has to be linked here before it can be passed to
        /// the navigation methods below.
        /// </summary>
        void Configure(string pageKey, System.Type pageType);

        /// <summary>
        /// Goes back to the previous page in the services memory.
        /// </summary>
        /// <returns>void</returns>
        Task GoBack();

        /// <summary>
        /// Uses modal presentation and also creates a Navigation Stack. Takes the page key "Home", "NewStudent", "SettingsPage", etc.
        /// </summary>
        /// <param name="pageKey">string key</param>
        /// <param name="animated">true or false</param>
        /// <returns>void</returns>
        Task NavigateModalAsync(string pageKey, bool animated = true);

        /// <summary>
        /// Uses modal presentation and also creates a Navigation Stack. Takes the page key "Home", "NewStudent", "SettingsPage", etc.
        /// Also takes an object in case details are needed from a list.
        /// </summary>
        /// <param name="pageKey">string key</param>
        /// <param name="parameter">generic object param</param>
        /// <param name="animated">true or false, default is true</param>
        /// <returns>void</returns>
        Task NavigateModalAsync(string pageKey, object parameter, bool animated = true);

        /// <summary>
        /// Uses normal navigation. Takes the page key "Home", "NewStudent", "SettingsPage", etc.
        /// </summary>
        /// <param name="pageKey">string key</param>
        /// <param name="animated">true or false, default is true </param>
        /// <returns>void</returns>
        Task NavigateAsync(string pageKey, bool animated = true);

        /// <summary>
        /// Uses normal navigation. Takes the page key "Home", "NewStudent", "SettingsPage", etc.
        /// Also takes an object parameter in case detail is needed from a list item
        /// </summary>
        /// <param name="pageKey"></param>
        /// <param name="parameter"></param>
        /// <param name="animated">true or false, default is true</param>
        /// <returns></returns>
        Task NavigateAsync(string pageKey, object parameter, bool animated = true);

    }
}
