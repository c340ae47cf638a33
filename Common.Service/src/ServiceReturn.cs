using System.Collections.Generic;
using Common.Error;
using static Common.Service.Constants;

namespace Common.Service
{
	///<summary>
	///		This is the return value of all services. All services have a return value based on the standard enum, 
	///			with the specific object being returned generically.
	///</summary>
	public class ServiceReturn<TRet> : ServiceReturnNoRet
		where TRet : class
	{
		/// <summary>
		/// These fields shadow the base class's own; Status, GetErrors and AddError use the base
		/// fields, so these copies stay apart from them.
		/// </summary>
		private System.Enum _returnStatus;
		private List<System.Exception> _errors = new List<System.Exception> ();
		private TRet _return;

		///<summary>
		///		This is the main constructor. It is used to create a non-success/error value. Sometimes used, 
		///			especially when we want to initialize to a default "no success" type value.
		///</summary>
		///<param name="initStatus">The enum value with which to initialize this object.</param>
		///<param name="initRet">The returned value with which to populate this object.</param>
		public ServiceReturn ( System.Enum initStatus , TRet initRet = null ) : base ( initStatus )
		{
			// Duplicates the status the base constructor already stored, so the two can drift once
			// Status is set later.
			_returnStatus = initStatus;
			_return = initRet;
		}

		///<summary>
		///		Returns the generic return object that was returned from the service. Observers for this service can look at
		///			the IsSuccess to know whether to go on with this return. This IsSuccess looks at the SucessStatus to make 
		///			this evaluation. Note the SucessStatus is usually {True, False, Fatal}.
		///</summary>
		public TRet Return
		{
			get { return _return; }
			set { _return = value; }
		}

		// Sugar
		/// <summary>
		/// Converts BaseReturn objects to Type T
		/// </summary>
		/// <param name="baseReturn"></param>
		public static implicit operator TRet ( ServiceReturn<TRet> baseReturn )
		{
			return baseReturn.Return;
		}

		///<summary>
		///		Usnig this return-prop to allow accessing the return as just an object (non-specific-typed).
		///</summary>
		public override object ReturnAsObj
		{
			get { return Return; }
		}
	}
}
