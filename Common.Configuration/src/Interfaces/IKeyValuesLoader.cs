using Common.Configuration.Model;

namespace Common.Configuration.Interfaces
{
    /// <summary>
    /// An interface for loading key values.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public interface IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues
    {
        /// <summary>
        /// Should determine what the underlying key values source is and check it
        /// is a good loader. For example, if the underlying loader is a file, this
        /// would be checking that we can open the file. This could be also where
        /// they loader determines if a secondary source of key values is used, such
        /// as saving the container for later if the underlying one fails.
        /// </summary>
        /// <returns></returns>
        bool IsValid();

        /// <summary>
        /// Loads the key values from the source for the given configuration.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration);
    }
}
