using Microsoft.Extensions.Logging;
using Common.Error;
using Common.Service.Interfaces;

namespace Common.Service
{
	///<summary>
	///		Service-element error handling. Handles all forms of SP error processing.
	///</summary>
	public class BaseServiceErrorHandler : BaseErrorHandler
	{
		///<summary>
		///		Constructor. Ensures components are initialized.
		///</summary>
		///<param name="logger">The passed in logger.</param>
		public BaseServiceErrorHandler ( ILogger logger ) : base ( logger )
		{
		}

		///<summary>
		///		Generic core error handler for services.
		///</summary>
		///<param name="E">The exception being handled.</param>
		///<param name="serviceReturn">The service return object.</param>
		public virtual void HandleError ( System.Exception E , IServiceReturn serviceReturn )
		{
			// Unlike BaseService.HandleError, serviceReturn is not checked here, so a null return
			// fails only after the error is already logged.
			DefaultHandleError ( E );
			serviceReturn.AddError ( E );
		}
	}
}
