namespace MilaTor
{
    /// <summary>
    /// Just to make sure that our server is up and running this script will check that we can connect to our own api
    /// </summary>
    public interface IUrlCheckInterface
    {
        /// <summary>
        /// takes in a string most likely our api url and checks to see that the response is not empty
        /// </summary>
        /// <param name="url"></param>
        /// <returns>bool</returns>
        bool CanOpenURL(string url);
    }
}
