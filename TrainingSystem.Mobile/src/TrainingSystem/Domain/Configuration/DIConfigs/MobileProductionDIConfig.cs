/*
 * Applies the base mobile registrations first, then uses ReplaceDI to register HttpClient as a
 * singleton built with its default constructor, so it is shared across resolutions.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using TrainingSystem.Domain.Configuration.DIConfigs;

namespace TrainingSystem.Domain.Configuration.DIConfigs
{
    public class MobileProductionDIConfig : MobileDIConfig
    {
        protected override void ConfigureDI(IServiceCollection serviceCollection)
        {
            base.ConfigureDI(serviceCollection);

            ReplaceDI<HttpClient>(serviceCollection, 
                    ServiceLifetime.Singleton, (isp) => 
                    new HttpClient());
        }

    }
}
