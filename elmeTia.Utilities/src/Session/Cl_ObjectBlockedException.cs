using System;

namespace elmeTia.Utilities.Session
{
	/// <summary>
	/// This exception is thrown, when trying to block object that is already blocked
	/// </summary>
	public class Cl_ObjectBlockedException : Exception
	{
		/// <summary>
		/// No message goes to the base constructor. Message is rebuilt from the properties on every
		/// read, so later changes to MachineName or DateBlocked show up in it.
		/// </summary>
		public Cl_ObjectBlockedException(String vrpUserName, String vrpMachineName, DateTime vrpDateBlocked)
		{
			UserName = vrpUserName;
			MachineName = vrpMachineName;
			DateBlocked = vrpDateBlocked;
		}

		public override String Message
		{ 
			get
			{ 
				// Date and time use the current culture's short patterns.
				return String.Format("Obiekt został zablokowany przez użytkownika {0} na komputerze {1}\ndnia {2} o godzinie {3}.",
				                     UserName, MachineName, DateBlocked.ToShortDateString(), DateBlocked.ToShortTimeString());
			}
		}

		/// <summary>
		/// Get message formatted in html
		/// </summary>
		public String FormattedMessage
		{
			get
			{
				// Same text as Message with the values in bold tags. The line break stays as \n
				// rather than <br>.
				return String.Format("Obiekt został zablokowany przez użytkownika <b>{0}</b> na komputerze <b>{1}</b>\ndnia <b>{2}</b> o godzinie <b>{3}</b>.",
				                     UserName, MachineName, DateBlocked.ToShortDateString(), DateBlocked.ToShortTimeString());
			}
		}

		/// <summary>
		/// Name of the user that blocked object
		/// </summary>
		public String UserName { get; private set; }
		/// <summary>
		/// Name of the computer, that blocked object
		/// </summary>
		public String MachineName { get; set; }
		/// <summary>
		/// Date, when object was blocked
		/// </summary>
		public DateTime DateBlocked { get; set; }
	}
}
