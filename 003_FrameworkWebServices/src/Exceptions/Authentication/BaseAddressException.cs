using System;

namespace Framework.WebServices.Exceptions.Authentication
{
	/// <summary>
	/// Thrown by BaseAddressProvider when the MCAS lookup returns a non-success status, with the
	/// failing status check as the inner exception. It carries the school id so handlers can report
	/// which school failed.
	/// </summary>
	public class BaseAddressException : Exception
	{
		public BaseAddressException(string schoolId)
		{
			SchoolId = schoolId;
		}

		public BaseAddressException(string schoolId, string message) : base(message)
		{
			SchoolId = schoolId;
		}

		public BaseAddressException(string schoolId, string message, Exception inner) : base(message, inner)
		{
			SchoolId = schoolId;
		}

		public string SchoolId { get; }
	}
}
