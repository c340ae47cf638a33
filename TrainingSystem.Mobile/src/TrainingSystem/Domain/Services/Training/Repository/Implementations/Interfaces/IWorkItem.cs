/*
 * Named unit of work that returns an HTTP response when run asynchronously.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces
{
    public interface IWorkItem
    {
        String Name { get;}
        Task<HttpResponseMessage> ExecuteAsync();
    }
}
