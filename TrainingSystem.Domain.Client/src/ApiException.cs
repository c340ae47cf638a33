namespace TrainingSystem.Domain.Client
{
    /// <summary>
    /// Thrown by the service clients when the server answers with a status code the operation does not
    /// declare, or with a body that cannot be read (NSwag's exception class).
    /// </summary>
    public partial class ApiException : System.Exception
    {
        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + ((response == null) ? "(null)" : response.Substring(0, response.Length >= 512 ? 512 : response.Length)), innerException)
        {
        }
    }
}
