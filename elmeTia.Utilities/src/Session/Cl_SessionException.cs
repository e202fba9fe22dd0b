using System;

namespace elmeTia.Utilities.Session
{
	/// <summary>
	/// This exception is trown, when exception related to session is thrown
	/// </summary>
	public class Cl_SessionException : Exception
	{
		/// <summary>
		/// Allows to set exception message to send to user
		/// </summary>
		/// <param name="message">
		/// Exception message
		/// </param>
		public Cl_SessionException(String message)
			: base(message)
		{
		}
	}
}
