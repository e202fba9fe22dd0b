using System;

namespace elmeTia.Utilities.Session.Entity
{
	/// <summary>
	/// Entity class for session
	/// </summary>
	public class ClE_Session
	{
		/// <summary>
		/// Session guid
		/// </summary>
		public Guid Guid { get; set; }
		/// <summary>
		/// Full name of the user
		/// </summary>
		public String UserName { get; set; }
		/// <summary>
		/// Date, when session was created
		/// </summary>
		public DateTime Date { get; set; }
		/// <summary>
		/// Computer name
		/// </summary>
		public String Computer { get; set; }
	}
}
