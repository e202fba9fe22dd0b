using System;

namespace elmeTia.Utilities.Session.Entity
{
	/// <summary>
	/// Entity class for cache data for blockade
	/// </summary>
	public class ClE_Blockade
	{
		/// <summary>
		/// UserId
		/// </summary>
		public Int32 UserId { get; set; }
		/// <summary>
		/// User FullName
		/// </summary>
		public String UserName { get; set; }
		/// <summary>
		/// Date of blockade
		/// </summary>
		public DateTime Date { get; set; }
		/// <summary>
		/// Machine name
		/// </summary>
		public String MachineName { get; set; }
	}
}
