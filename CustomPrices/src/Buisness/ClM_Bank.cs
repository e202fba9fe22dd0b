/*
 * Runs the stored procedure zzs_mob_GetDefaultBankId on the caller's connection, which must
 * already be open, and returns its first scalar value as an int.
 */
using System;
using MobileBase.Entity;
using System.Data.SqlClient;
using System.Data;


namespace CustomPrices.Buisness
{
	internal static class ClM_Bank
	{
		/// <summary>
		/// Gets default bank ID
		/// </summary>
		/// <param name="vrpConnection">server connection</param>
		/// <returns>ID of the bank</returns>
		internal static int GetDefaultBankId(SqlConnection vrpConnection)
		{
			SqlCommand lsqlCommand = new SqlCommand("zzs_mob_GetDefaultBankId");
			lsqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
			lsqlCommand.Connection = vrpConnection;

			using (lsqlCommand)
			{
				try
				{
					// An empty result set gives 0, while a NULL first cell makes Convert.ToInt32
					// throw.
					return Convert.ToInt32(lsqlCommand.ExecuteScalar());
				}
				catch (Exception lException)
				{
					throw lException;
				}
			}
		}
	}
}
