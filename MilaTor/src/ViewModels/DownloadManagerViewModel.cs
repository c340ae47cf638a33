/*
 * Wraps the signed-in user and fetches fresh enrollment data through a training service. The
 * service is built from the user's Id on first use, so User must be set before
 * GetLatestDataForEnrollment is called.
 */
using System;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Common.Configuration;
using System.Threading.Tasks;
using static Common.Service.Constants;
using TrainingSystem.Domain.Services.User;


namespace MilaTor.ViewModels
{
    class DownloadManagerViewModel : BaseViewModel
    {

        private AuthUser user;

        public AuthUser User
        {
            get { return user; }
            set { SetProperty(ref user, value); }
        }

        private TrainingService training;

        /// <summary>
        /// Built lazily from User.Id on first access and then kept. A later change to User does not
        /// change the user it was built for.
        /// </summary>
        private TrainingService Training
        {
            get
            {
                if (training == null)
                {
                    training = new TrainingService(User.Id);
                }
                return training;
            }
        }

        /// <summary>
        /// A null user leaves User unset. User must then be assigned before Training is first used.
        /// </summary>
        public DownloadManagerViewModel(AuthUser user)
        {
            if (user != null)
            {
                User = user;
            }
        }

        /// <summary>
        /// Returns the Return payload of the service reply, whatever its status.
        /// </summary>
        public async Task<Enrollment> GetLatestDataForEnrollment(string enrollmentId)
        {
            var ret = await Training.GetEnrollmentAsync(enrollmentId);

            return ret.Return;
        }
    }
}
