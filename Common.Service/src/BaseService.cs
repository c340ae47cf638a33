using Common.Error;
using Common.Service.Interfaces;

namespace Common.Service
{
	///<summary>
	///		Base class for creating service entities, with core-required service knowlege built in.
	///</summary>
	public class BaseService
	{
		private BaseServiceErrorHandler _errorHandler;

		///<summary>
		///		Constructor. Basically just exists to assign a ErrorHanlder.
		///</summary>
		///<param name="baseErrorHandler">The error handler for this service.</param>
		protected BaseService ( BaseServiceErrorHandler baseErrorHandler )
		{
			// The handler is stored before the check, so a failing null check leaves no object to
			// use; Validation.Ck is expected to throw when its check fails.
			_errorHandler = baseErrorHandler;
			Validation.Ck ( x => x.Null ( "Base error handler cannot be null." , _errorHandler ) );
		}

		///<summary>
		///		Error handler prop getter.
		///</summary>
		public BaseServiceErrorHandler ErrorHandler
		{
			get { return _errorHandler; }
		}

		///<summary>
		///		Generic BaseService core error handler.
		///</summary>
		///<param name="E">The caught exception.</param>
		///<param name="serviceReturn">The service return, to populate with the exception.</param>
		public virtual void HandleError ( System.Exception E , IServiceReturn serviceReturn )
		{
			// Only the return is checked here; the handler was already checked non-null in the
			// constructor.
			Validation.Ck ( v => v.Null ( "Service return, in error handle cannot be null." , serviceReturn ) );

			// Logging runs before the error is recorded, so an exception from the logger leaves
			// the return without the error.
			_errorHandler.DefaultHandleError ( E );
			serviceReturn.AddError ( E );
		}
	}
}
