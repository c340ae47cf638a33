using System;
using System.Collections.Generic;

namespace Common.Service.Interfaces
{
	///<summary>
	///		An interface for allowing unified access to IServiceReturns without a T param def.
	///</summary>
	public interface IServiceReturn
	{
		void AddError ( Exception exception );

		/// <summary>
		/// Implementations tie this to a status equal to RetValEnum.SUCCESS.
		/// </summary>
		bool Successful { get; }

		bool StatusEquals ( Enum inToCheck );

		IEnumerable<Exception> GetErrors ();

		/// <summary>
		/// Settable, so callers can change the status after errors have been added without any
		/// check.
		/// </summary>
		System.Enum Status { get; set; }

		object ReturnAsObj { get; }
	}
}
