using Microsoft.Extensions.DependencyInjection;
using System;

namespace Common.Configuration.Interfaces
{
    /// <summary>
    /// An interface for DI configuration management.
    /// </summary>
    public interface IDIConfiguration
    {
        /// <summary>
        /// Has the system been configured? This is useful for multiple configurations when the DI gets loaded
        /// multiple times, we want to configure only once.
        /// </summary>
        /// <returns></returns>
        bool SystemConfigured();

        /// <summary>
        /// Configure the DI.
        /// </summary>
        /// <param name="serviceCollection"></param>
        void Configure(IServiceCollection serviceCollection);

        /// <summary>
        /// Add service initialization functions.
        /// </summary>
        /// <param name="toAdd"></param>
        void AddForConfig(Action<IServiceCollection> toAdd);
    }
}
