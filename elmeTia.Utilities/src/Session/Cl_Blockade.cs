/*
 * Wraps one object lock for a program, user and session, and sends every database call through a
 * single static ClM_Blockade shared by all instances. IsBlocked must be called first when the
 * holder's date, machine or name is needed, because only it fills those fields.
 */
using System;
using elmeTia.Utilities.Session.Manager;

namespace elmeTia.Utilities.Session
{
	internal sealed class Cl_Blockade
	{
		private static readonly ClM_Blockade vrcManager = new ClM_Blockade();
		private readonly Int32 vrcObjectId;
		private readonly Int32 vrcObjectType;
		private DateTime vrcDate;
		private String vrcComputer;
		private readonly Guid vrcSessionGuid;
		private readonly Int32 vrcProgramId;
		private readonly Int32 vrcUserId;
		private String vrcUserName;

		public Cl_Blockade(Int32 vrpProgramId, Int32 vrpObid, Int32 vrpObType, Guid vrpSessionGuid, Int32 vrpUserId, String vrpUserName)
		{
			this.vrcObjectId = vrpObid;
			this.vrcObjectType = vrpObType;
			this.vrcSessionGuid = vrpSessionGuid;
			this.vrcProgramId = vrpProgramId;
			this.vrcUserId = vrpUserId;
			this.vrcUserName = vrpUserName;
		}

		public void Block()
		{
			vrcManager.Block(vrcSessionGuid, vrcObjectId, vrcObjectType, vrcProgramId, vrcUserId, vrcUserName);
		}

		public void Unblock()
		{
			// Deletes by object, type and program without any user check, so it removes the row
			// whoever holds it.
			vrcManager.Unblock(vrcObjectId, vrcObjectType, vrcProgramId);
		}

		public static void Delete(Guid vrpGuid)
		{
			vrcManager.Delete(vrpGuid);
		}

		public void UpdateTimestamp()
		{
			vrcManager.UpdateTimestamp(vrcObjectId, vrcObjectType, vrcProgramId, vrcUserId);
		}

		public Boolean IsBlocked()
		{
			var blk = vrcManager.GetBlockade(vrcObjectId, vrcObjectType, vrcProgramId);
			if (blk != null)
			{
				// A row held by the same user id and name counts as not blocked.
				if (blk.UserId == vrcUserId && blk.UserName == vrcUserName)
				{
					return false;
				}

				vrcDate = blk.Date;
				vrcComputer = blk.MachineName;
				// Overwrites the caller's name, so UserName now reports the holder.
				vrcUserName = blk.UserName;

				return true;
			}

			return false;
		}

		public Int32 ObjectId { get { return vrcObjectId; } }
		public Int32 ObjectType { get { return vrcObjectType; } }
		public DateTime DateBlocked { get { return this.vrcDate; } }
		public String ComputerBlocked { get { return this.vrcComputer; } }
		public String UserName { get { return this.vrcUserName; } }
	}
}
