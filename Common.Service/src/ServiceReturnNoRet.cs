using System.Collections.Generic;
using Common.Service.Interfaces;
using Common.Error;
using static Common.Service.Constants;

namespace Common.Service
{
	///<summary>
	///		This is the return value of all services. All services have a return value based on the standard enum, 
	///			with the specific object being returned generically.
	///</summary>
	public class ServiceReturnNoRet : IServiceReturn
	{
		private List<System.Exception> _errors = new List<System.Exception> ();
		private System.Enum _returnStatus;

		///<summary>
		///		This is the main constructor. It is used to create a non-success/error value. Sometimes used, 
		///			especially when we want to initialize to a default "no success" type value.
		///</summary>
		public ServiceReturnNoRet ( System.Enum initStatus )
		{
			_returnStatus = initStatus;
		}

		///<summary>
		///		Allows for a copy of values from a ServiceReturn here (because subclassing is a pain).
		///</summary>
		public void CopyFromServiceReturn ( ServiceReturnNoRet serviceReturn )
		{
			if ( ( object ) serviceReturn != null )
			{
				// Errors are appended, not replaced, so copying twice from the same source
				// duplicates them.
				_errors.AddRange ( serviceReturn.GetErrors () );
				// The status is overwritten only when the source is non-null; a null source leaves
				// this object unchanged.
				_returnStatus = serviceReturn.Status;
			}
		}

		///<summary>
		///		This property provides for the getting/setting of the internal return status.
		///			This value is important because it is used when observers are trying to determine
		///			if they should proceed with the use of this object, or not.
		///</summary>
		public System.Enum Status
		{
			get { return _returnStatus; }
			set { _returnStatus = value; }
		}

		///<summary>
		///		Returns the Enum value as an int (based on the Enum value).
		///</summary>
		public int StatusInt
		{
			// For an int-backed enum the hash code equals the underlying value, e.g.
			// RetValEnum.FATAL gives 2.
			get { return _returnStatus.GetHashCode (); }
		}

		///<summary>
		///		This method allows adding an exception value into the list for this return.
		///</summary>
		///<param name="exception">The exception to add.</param>
		public void AddError ( System.Exception exception )
		{
			_errors.Add ( exception );
		}

		///<summary>
		///		Returns whether there's been no errors encountered yet.
		///</summary>
		public bool NoErrors
		{
			get { return _errors.Count == 0; }
		}

		// Sugar
		/// <summary>
		/// Contract overload on the == operator
		/// </summary>
		/// <param name="left">Left side of the ==</param>
		/// <param name="right">Right side of the ==</param>
		/// <returns>True of there's a match</returns>
		public static bool operator == ( [ValidatedNotNull] ServiceReturnNoRet left , [ValidatedNotNull] System.Enum right )
		{
			Validation.Ck ( v =>
			{
				v.Null ( "Service return must not be null." , left );
				v.Null ( "Enum cannot be null." , right );
			} );

			// Comparison goes through a temporary return so that both == overloads share the same
			// hash-code rule.
			return left == new ServiceReturnNoRet ( right );
		}

		/// <summary>
		/// Overload for != operator.
		/// </summary>
		/// <param name="left">The ServiceReturn object</param>
		/// <param name="right">The right side of the != (Enum-derived).</param>
		/// <returns></returns>
		public static bool operator != ( ServiceReturnNoRet left , System.Enum right )
		{
			// A null left makes the inner == false, so this returns true for null.
			return !( left == new ServiceReturnNoRet ( right ) );
		}

		/// <summary>
		/// Another overload for == operator.
		/// </summary>
		/// <param name="left">The first operand.</param>
		/// <param name="right">The second operand.</param>
		/// <returns></returns>
		public static bool operator == ( ServiceReturnNoRet left , ServiceReturnNoRet right )
		{
			var eq = false;
			// Either side null gives false, even when both are null.
			if ( ( ( object ) left != null ) && ( ( object ) right != null ) )
			{
				// Equality compares only enum hash codes, so values of different enum types with
				// the same number compare equal, e.g. RetValEnum.SUCCESS and any other enum's 0.
				eq = left.Status.GetHashCode () == right.Status.GetHashCode ();
			}

			return eq;
		}

		/// <summary>
		/// Another overload for != operator.
		/// </summary>
		/// <param name="left">The first operand.</param>
		/// <param name="right">The second operand.</param>
		/// <returns></returns>
		public static bool operator != ( ServiceReturnNoRet left , ServiceReturnNoRet right )
		{
			var neq = false;
			// Either side null also gives false here, so == and != can both be false for the same
			// pair.
			if ( ( ( object ) left != null ) && ( ( object ) right != null ) )
			{
				neq = left.Status.GetHashCode () != right.Status.GetHashCode ();
			}
			return neq;
		}

		/// <summary>
		/// Overriding equals to ensure we have better equality comparison.
		/// </summary>
		/// <param name="toCheckEquals">The object to check for equals.</param>
		/// <returns></returns>
		public override bool Equals ( object toCheckEquals )
		{
			var eqd = false;
			if ( toCheckEquals != null )
			{
				// An enum argument is compared by status alone, so Equals can be true for a
				// non-ServiceReturn object.
				if ( toCheckEquals is System.Enum )
				{
					eqd = this == ( System.Enum ) toCheckEquals;
				}
				else if ( toCheckEquals is ServiceReturnNoRet )
				{
					eqd = this == ( ServiceReturnNoRet ) toCheckEquals;
				}
			}
			return eqd;
		}

		///<summary>
		///		Returns all the errors that have been encountered, as a collection of exceptions.
		///</summary>
		public IEnumerable<System.Exception> GetErrors ()
		{
			// The live list is returned, so a caller casting it back can change the errors held
			// here.
			return _errors;
		}

		///<summary>
		///		Standard GetHashCode override. Returns the internal Enum GetHashCode value.
		///</summary>
		public override int GetHashCode ()
		{
			// Consistent with Equals: equal statuses give equal hash codes, though errors and
			// return values are ignored.
			return Status.GetHashCode ();
		}

		///<summary>
		///		Overriding the basic ToString method.
		///</summary>
		public override string ToString ()
		{
			return "Status: " + Status.ToString ();
		}

		///<summary>
		///		This method allows checking an internal Enum-derived value, passed as a param, against
		///			the internal value in this class. Used commonly throughout applications to return a pass/fail,
		///			on certain enum values (usually RetVal-type enums like RetValEnum.SUCCESS or RetValEnum.FAILURE).
		///</summary>
		///<param name="statusToCheck">The value with which this object should check its internal value.</param>
		public bool StatusEquals ( System.Enum statusToCheck )
		{
			// Throws NullReferenceException if statusToCheck or Status is null.
			return Status.GetHashCode () == statusToCheck.GetHashCode ();
		}

		///<summary>
		///		Using this return-prop to allow accessing the return as just an object (non-specific-typed).
		///</summary>
		public virtual object ReturnAsObj
		{
			// Always null here; only ServiceReturn<TRet> supplies a value.
			get { return null; }
		}

		///<summary>
		///		Returning a bool if this object represents a success value or not.
		///</summary>
		public bool Successful
		{
			// Any enum whose value is 0 also counts as success, since only hash codes are
			// compared.
			get { return StatusEquals ( RetValEnum.SUCCESS ); }
		}
	}
}
