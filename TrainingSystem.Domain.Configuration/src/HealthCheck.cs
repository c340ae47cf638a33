/*
 * Checks the user and training services and returns one readable status line for each, user
 * service first.
 */
using Common.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.User;

namespace TrainingSystem.Domain.Configuration
{
    public static class HealthCheck
    {
        public static async Task<ICollection<String>> CheckSystemAsync() 
        {
            List<String> ret = new List<string>();
            UserService us = new UserService("1");
            TrainingService ts = new TrainingService("1");

            // The checks run one after another; if either throws, the exception propagates and no
            // list is returned.
            var userServiceHC = await us.HealthCheckAsync();
            var trainingServiceHC = await ts.HealthCheckAsync();
            ret.Add("UserService health check: "+userServiceHC.ToString()+".");
            ret.Add("TrainingService health check: " + trainingServiceHC.ToString() + ".");

            // The result is an array, so calling Add on the returned collection throws
            // NotSupportedException.
            return ret.ToArray();
        }

    }
}
