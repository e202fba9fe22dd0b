using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using elmeTia.Utilities.Session.Interface;
using elmeTia.Utilities.Session.Manager;
using System.Transactions;

namespace elmeTia.Utilities.Session
{
	/// <summary>
	/// Class that represents user session in program window
	/// </summary>
	public class Cl_Session : IDisposable, I_ObjectBlocker, I_Session
	{
		/// <summary>
		/// The tick is 1 × 60000 = 60000 ms. Rows untouched for more than 3 minutes are purged, so
		/// a live session survives about two missed ticks.
		/// </summary>
		private const Int32 cncTimerMinutes = 1;
		private const Int32 cncDeleteOldMinutes = 3;

		private readonly ClM_Session vrcManager = new ClM_Session();
		private readonly Object vrcSyncObject = new Object();
		private Guid vrcGuid;
		private readonly Int32 vrcUserId;
		private readonly String vrcUserName;
		private DateTime vrcDate;
		private String vrcComputer;
		/// <summary>
		/// A Windows Forms timer raises Tick on the thread that owns its message loop. Ticks
		/// therefore only happen while that loop is pumping.
		/// </summary>
		private readonly Timer vrcTimer;
		private readonly Int32 vrcProgramId;
		private readonly List<Cl_Blockade> vrcBlocades = new List<Cl_Blockade>();

		public Cl_Session(Int32 vrpProgramId, Int32 vrpUserId, String vrpUserName)
		{
			this.vrcUserId = vrpUserId;
			this.vrcUserName = vrpUserName;
			// This matches the se_machinename written by SaveSession, so the fallback lookup in
			// IsExists finds sessions from this computer.
			this.vrcComputer = Environment.MachineName;
			vrcTimer = new Timer();
			vrcTimer.Interval = cncTimerMinutes * 60000;
			vrcTimer.Tick += new EventHandler(vrcTimer_Tick);
			this.vrcProgramId = vrpProgramId;
		}

		public Cl_Session(Int32 vrpProgramId)
			: this(vrpProgramId, Cl_ProgramProperties.User.Id, Cl_ProgramProperties.User.FullName)
		{
		}

		#region Methods used in dispose pattern

		/// <summary>
		/// The vrpDisposing flag is ignored. IsDisposed guarantees that CloseSession runs at most
		/// once.
		/// </summary>
		protected virtual void Dispose(Boolean vrpDisposing)
		{
			if (!IsDisposed)
			{
				CloseSession();
				IsDisposed = true;
			}
		}

		#endregion

		#region Session methods


		private void vrcTimer_Tick(Object sender, EventArgs e)
		{
			// Exceptions are swallowed so that a lost connection does not surface in the UI. The
			// next tick retries.
			try
			{
				// The row may have been purged as stale. It is recreated before timestamps are
				// refreshed so that the blockades refer to a live session.
				if (!IsExists())
				{
					SaveSession();
				}

				UpdateTimestamp();

				DeleteOldSessionsAndBlockades();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Start session and update it every minute
		/// </summary>
		/// <exception cref="Cl_SessionException">
		/// Exception is thrown, when license limit is reached
		/// </exception>
		public void StartSession()
		{
			if (!IsExists())
			{
				// A LicenseCount of zero or less means no limit. For example, with a limit of 5
				// and 5 active sessions, a sixth start throws.
				if (LicenseCount > 0 && GetActiveSessionsCount() >= LicenseCount)
				{
					throw new Cl_SessionException("Wykorzystany został limit licencji.");
				}

				this.SaveSession();
			}
			else
			{
				this.UpdateTimestamp();
			}

			IsSessionStarted = true;
			// The timer starts only once a session Guid is known, so the first tick refreshes an
			// existing row.
			vrcTimer.Start();
		}

		/// <summary>
		/// Saving session in database
		/// </summary>
		private void SaveSession()
		{
			lock (vrcSyncObject)
			{
				vrcGuid = vrcManager.SaveSession(vrcUserId, vrcUserName, vrcProgramId);
			}
		}

		private void CloseSession()
		{
			// The timer is stopped first so a later tick cannot save the session again after its
			// row is deleted.
			vrcTimer.Dispose();

			lock (vrcSyncObject)
			{
				vrcManager.DeleteSessions(vrcGuid);

				foreach (var item in vrcBlocades)
				{
					item.Unblock();
				}
				vrcBlocades.Clear();

				// Guid.Empty marks "no session", which makes IsExists fall back to the lookup by
				// user and computer.
				vrcGuid = Guid.Empty;
				IsSessionStarted = false;
			}
		}

		/// <summary>
		/// Check, if session exists for user
		/// </summary>
		/// <returns></returns>
		private Boolean IsExists()
		{
			Entity.ClE_Session ses = null;

			lock (vrcSyncObject)
			{
				// The lookup tries the stored Guid first. Failing that, it looks for a session
				// left by this user on this computer.
				if (vrcGuid != Guid.Empty)
				{
					ses = vrcManager.GetSession(vrcGuid, vrcUserId, vrcProgramId);
				}

				if (ses == null)
				{
					ses = vrcManager.GetSession(vrcUserId, vrcComputer, vrcProgramId);
					if (ses != null)
					{
						// Blockades of a session found by the fallback are not in vrcBlocades, so
						// they are dropped before the session is taken over.
						Cl_Blockade.Delete(ses.Guid);
					}
				}
			}

			if (ses != null)
			{
				vrcGuid = ses.Guid;
				vrcDate = ses.Date;
				vrcComputer = ses.Computer;
			}

			return ses != null;
		}

		private Int32 GetActiveSessionsCount()
		{
			lock (vrcSyncObject)
			{
				return vrcManager.GetActiveSessionsCount(vrcProgramId);
			}
		}

		private void UpdateTimestamp()
		{
			lock (vrcSyncObject)
			{
				vrcManager.UpdateTimestamp(vrcGuid);
				foreach (var item in vrcBlocades)
				{
					item.UpdateTimestamp();
				}
			}
		}

		/// <summary>
		/// Delete Sessions and Blockades older than 3 minutes
		/// </summary>
		private void DeleteOldSessionsAndBlockades()
		{
			lock (vrcSyncObject)
			{
				vrcManager.DeleteOldSessionsAndBlockades(vrcProgramId, cncDeleteOldMinutes);
			}
		}

		#endregion

		#region Blockade maintenance

		/// <summary>
		/// Block requested object
		/// </summary>
		/// <param name="vrpObjectId">
		/// Object id
		/// </param>
		/// <param name="vrpObjectType">
		/// Object type
		/// </param>
		/// <exception cref="Cl_ObjectBlockedException">
		/// Exception thrown when trying to block object that is blocked by another user
		/// </exception>
		public void BlockObject(Int32 vrpObjectId, Int32 vrpObjectType)
		{
			if (!IsSessionStarted)
				throw new ArgumentException("Należy najpierw stworzyć sesję metodą StartSession()");

			// RequiresNew keeps this work out of any ambient transaction. RepeatableRead is
			// requested for the check-then-insert. If Complete is not reached, for example when
			// the blocked exception is thrown, the scope rolls back on dispose.
			using (TransactionScope trs = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions()
				{ IsolationLevel = System.Transactions.IsolationLevel.RepeatableRead }))
			{
				lock (vrcSyncObject)
				{
					// there is no session, because wasn't created or something bad happened, then ...
					if (!IsExists())
					{
						// ... subtracts one license
						SaveSession();
					}

					// cache data about block
					Cl_Blockade blk = new Cl_Blockade(vrcProgramId, vrpObjectId, vrpObjectType, vrcGuid, vrcUserId, vrcUserName);
					if (blk.IsBlocked())
					{
						throw new Cl_ObjectBlockedException(blk.UserName, blk.ComputerBlocked, blk.DateBlocked);
					}

					// The list holds at most one entry per object and type, and SingleOrDefault
					// would throw on two. Blocking an object this session already holds does
					// nothing.
					Cl_Blockade blk1 = vrcBlocades.SingleOrDefault(vrlObiekt => vrlObiekt.ObjectId == vrpObjectId && vrlObiekt.ObjectType == vrpObjectType);
					if (blk1 == null)
					{
						blk1 = new Cl_Blockade(vrcProgramId, vrpObjectId, vrpObjectType, vrcGuid, vrcUserId, vrcUserName);
						vrcBlocades.Add(blk1);
						blk1.Block();
					}
				}

				trs.Complete();
			}
		}

		/// <summary>
		/// Unblock object in session
		/// </summary>
		/// <param name="vrpObjectId">
		/// Object id
		/// </param>
		/// <param name="vrpObjectType">
		/// Object type
		/// </param>
		/// <exception cref="ArgumentException">
		/// Exception is thrown, when trying to call this method, before session is started
		/// </exception>
		public void UnblockObject(Int32 vrpObjectId, Int32 vrpObjectType)
		{
			if (!IsSessionStarted)
				throw new ArgumentException("Należy najpierw stworzyć sesję metodą StartSession()");

			// Only objects blocked through this session are released. Unknown ids are ignored.
			Cl_Blockade blk = vrcBlocades.SingleOrDefault(vrlObiekt => vrlObiekt.ObjectId == vrpObjectId && vrlObiekt.ObjectType == vrpObjectType);
			if (blk != null)
			{
				lock (vrcSyncObject)
				{
					blk.Unblock();
					vrcBlocades.Remove(blk);
				}
			}
		}

		/// <summary>
		/// Check, if object is blocked by another user
		/// </summary>
		/// <param name="vrpObjectId">
		/// Object id
		/// </param>
		/// <param name="vrpObjectType">
		/// Object type
		/// </param>
		/// <returns>
		/// True if object is blocked
		/// </returns>
		public Boolean IsObjectBlocked(Int32 vrpObjectId, Int32 vrpObjectType)
		{
			lock (vrcSyncObject)
			{
				// A temporary instance is used only for the check. Objects locked by the same user
				// count as not blocked.
				Cl_Blockade blk = new Cl_Blockade(vrcProgramId, vrpObjectId, vrpObjectType, vrcGuid, vrcUserId, vrcUserName);
				return blk.IsBlocked();
			}
		}

		#endregion

		#region Dispose pattern

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public Int32 LicenseCount { get; set; }
		private Boolean IsDisposed { get; set; }
		public Boolean IsSessionStarted { get; private set; }

		/// <summary>
		/// Explicit implementation: the session itself acts as its object blocker.
		/// </summary>
		I_ObjectBlocker I_Session.ObjectBlocker { get { return this; } }
	}
}
