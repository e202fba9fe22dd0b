/*
 * Builds the INSERT and UPDATE SQL for one table from its column list. It then fills a command's
 * parameters and, after execution, copies the identity and date values from the result row back
 * into the object. Every statement declares @date from GETDATE(), uses it for columns registered
 * through AddDateColumn, and selects it back as Date. Inserts also return the new key as ID,
 * through SCOPE_IDENTITY() or, for a Guid identity, through an OUTPUT clause into a table
 * variable. Date columns must be registered before a query is built, or they are written from
 * parameters instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using elmeTia.Utilities.User.Interface;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
  internal class Cl_SaveUpdateQueryManager<T>
  {
    private readonly IEnumerable<Cl_Column> vrcColumns;
    private readonly Cl_TypicalColumnManager<T> vrcColumnManager;
    private readonly List<Cl_Column> vrcDateColumns = new List<Cl_Column>();

    public Cl_SaveUpdateQueryManager( string vrpColumnPrefix, IEnumerable<Cl_Column> vrpColumns )
    {
      vrcColumnManager = new Cl_TypicalColumnManager<T>( vrpColumnPrefix );
      vrcColumns = vrpColumns;
    }

    public void AddDateColumn( Cl_Column vrpColumn )
    {
      vrcDateColumns.Add( vrpColumn );
    }

    public string CreateSaveQuery( string vrpTableName )
    {
      // The Guid path is taken only when an identity column's property type is exactly Guid; a
      // Guid? identity goes through the SCOPE_IDENTITY path.
      if ( vrcColumns.FirstOrDefault( x => x.IsIdentity && x.Property.PropertyType == typeof( Guid ) ) == null )
        return CreateSaveQueryWithSimpleId( vrpTableName );
      else
        return CreateSaveQueryWithGuid( vrpTableName );
    }

    private string CreateSaveQueryWithGuid( string vrpTableName )
    {
      // The table variable name is made from the current tick count, so it is "@op" followed by
      // digits.
      var variableName = "@op" + DateTime.Now.Ticks;

      var varsqlstr = new StringBuilder( "DECLARE @date datetime\r\n" + "SET @date = GETDATE()\r\n" );
      varsqlstr.AppendFormat( "DECLARE {0} TABLE ( ID uniqueidentifier)", variableName );
      varsqlstr.AppendFormat( "INSERT INTO {0}\r\n", vrpTableName );
      varsqlstr.AppendFormat( "({0}) ",
      string.Join( ",\r\n", vrcColumns.Where( p => !p.IsIdentity ).Select( c => c.Name ) ) );
      // The OUTPUT clause has to sit between the column list and VALUES. It names the first
      // identity column.
      varsqlstr.AppendFormat( "OUTPUT inserted.{0} INTO {1} ",
          vrcColumns.FirstOrDefault( p => p.IsIdentity ).Name, variableName )
        .AppendFormat( "\r\nVALUES (" );

      foreach ( var column in vrcColumns.Where( p => !p.IsIdentity ) )
      {
        if ( vrcDateColumns.Contains( column ) ) varsqlstr.Append( "@date,\r\n" );
        else varsqlstr.AppendFormat( "@{0},\r\n", column.Name );
      }

      // Drops the trailing ",\r\n" left by the loop. For columns A and a registered date column B,
      // "@A,\r\n@date,\r\n" becomes "@A,\r\n@date".
      varsqlstr.Remove( varsqlstr.Length - 3, 3 );
      varsqlstr.Append( ")\r\n" );
      // Returns ID and Date in one row, the shape that UpdateColumns reads.
      varsqlstr.AppendFormat( "SELECT ID, @date as Date FROM {0}", variableName );

      return varsqlstr.ToString();
    }

    private string CreateSaveQueryWithSimpleId( string vrpTableName )
    {
      var varsqlstr = new StringBuilder( "DECLARE @date datetime\r\n" + "SET @date = GETDATE()\r\n" );
      varsqlstr.AppendFormat( "INSERT INTO {0}\r\n", vrpTableName );
      varsqlstr.AppendFormat( "({0}) VALUES ",
          string.Join( ",\r\n", vrcColumns.Where( p => !p.IsIdentity ).Select( c => c.Name ) ) )
        .Append( "(" );

      foreach ( var column in vrcColumns.Where( p => !p.IsIdentity ) )
      {
        if ( vrcDateColumns.Contains( column ) ) varsqlstr.Append( "@date,\r\n" );
        else varsqlstr.AppendFormat( "@{0},\r\n", column.Name );
      }

      varsqlstr.Remove( varsqlstr.Length - 3, 3 );
      varsqlstr.Append( ")\r\n" );
      // SCOPE_IDENTITY() gives the identity created in this batch's scope, so inserts made by
      // triggers do not replace it.
      varsqlstr.Append( "SELECT SCOPE_IDENTITY() as ID, @date as Date" );

      return varsqlstr.ToString();
    }

    public string CreateUpdateQuery( string vrpTableName )
    {
      var varSqlStr = new StringBuilder( "DECLARE @date datetime\r\n" + "SET @date = GETDATE()\r\n" );

      varSqlStr.AppendFormat( "UPDATE {0}\r\nSET\r\n", vrpTableName );

      // Every non-identity column is assigned, including non-identity primary keys, which are set
      // to their own current value.
      foreach ( var column in vrcColumns.Where( p => !p.IsIdentity ) )
      {
        varSqlStr.AppendFormat( "{0} = ", column.Name );
        if ( vrcDateColumns.Contains( column ) ) varSqlStr.Append( "@date,\r\n" );
        else varSqlStr.AppendFormat( "@{0},\r\n", column.Name );
      }

      varSqlStr.Remove( varSqlStr.Length - 3, 3 );
      varSqlStr.Append( "\r\nWHERE " );
      // Rows are matched on the primary-key columns, whose values AddCommandParameters binds under
      // the same "@" + Name.
      varSqlStr.Append( string.Join( " AND\r\n",
        vrcColumns.Where( p => p.IsPrimaryKey ).Select( c => string.Format( "({0} = @{0})", c.Name ) ) ) );
      varSqlStr.Append( "\r\nSELECT @date as Date" );

      return varSqlStr.ToString();
    }

    /// <summary>
    /// Adds one parameter per column, named "@" + Name to match the placeholders built above. User
    /// id and name columns are taken from the user and also written back into the object.
    /// </summary>
    public void AddCommandParameters( SqlCommand vrpCommand, object vrpObject, I_User vrpUser )
    {
      foreach ( var vrlColumn in vrcColumns )
      {
        /* Object property is user id, then set value from user to user id column */
        if ( vrcColumnManager.IsUserIdInsertColumn( vrlColumn ) ||
            vrcColumnManager.IsUserIdUpdateColumn( vrlColumn ) )
        {
          // Unwraps Nullable<T> because Convert.ChangeType cannot target a nullable type. An int?
          // property is converted to int before SetValue.
          var vrlType = Nullable.GetUnderlyingType( vrlColumn.Property.PropertyType ) ??
              vrlColumn.Property.PropertyType;

          vrlColumn.Property.SetValue( vrpObject, Convert.ChangeType( vrpUser.Id, vrlType ), null );
          vrpCommand.Parameters.AddWithValue( "@" + vrlColumn.Name, vrpUser.Id );
        }

        /* Ot is user, first and last name string */
        else if ( vrcColumnManager.IsUserNameInsertColumn( vrlColumn ) ||
            vrcColumnManager.IsUserNameUpdateColumn( vrlColumn ) )
        {
          var vrlType = Nullable.GetUnderlyingType( vrlColumn.Property.PropertyType ) ??
              vrlColumn.Property.PropertyType;

          // First and last name are joined with one space, so "Ann" and "Lee" give "Ann Lee".
          var tmpName = string.Format( "{0} {1}", vrpUser.FirstName, vrpUser.LastName );
          vrlColumn.Property.SetValue( vrpObject, Convert.ChangeType( tmpName, vrlType ), null );
          vrpCommand.Parameters.AddWithValue( "@" + vrlColumn.Name, tmpName );
        }

        /* Date */
        else if ( vrcColumnManager.IsDateInsertColumn( vrlColumn ) || vrcColumnManager.IsDateUpdateColumn( vrlColumn ) ||
            vrcColumnManager.IsTimestampColumn( vrlColumn ) )
        {
          vrpCommand.Parameters.AddWithValue( "@" + vrlColumn.Name, "@date" );
        }

        else
        {
          var tmpobj = vrlColumn.Property.GetValue( vrpObject, null );
          // A null property value is sent as DBNull.Value; a parameter whose value is null is
          // treated as not supplied by SqlCommand.
          if ( tmpobj == null )
            tmpobj = DBNull.Value;

          vrpCommand.Parameters.AddWithValue( "@" + vrlColumn.Name, tmpobj );
        }
      }
    }

    /// <summary>
    /// The reader must already be positioned on the result row, because the indexer reads the
    /// current row.
    /// </summary>
    public void UpdateColumns( IDataReader vrpDataReader, object vrpObject )
    {
      foreach ( var vrlColumn in vrcColumns )
      {
        /* Identity property */
        if ( vrlColumn.IsIdentity )
        {
          // Only the save queries return ID; the update query returns Date alone, so the identity
          // is left unchanged after an update.
          if ( HasColumn( vrpDataReader, "ID" ) )
          {
            var vrlType = Nullable.GetUnderlyingType( vrlColumn.Property.PropertyType ) ??
                vrlColumn.Property.PropertyType;

            vrlColumn.Property.SetValue( vrpObject, Convert.ChangeType( vrpDataReader["ID"], vrlType ), null );
          }
        }

        /* Date property */
        else if ( vrcColumnManager.IsDateInsertColumn( vrlColumn ) || vrcColumnManager.IsDateUpdateColumn( vrlColumn ) )
        {
          var vrlType = Nullable.GetUnderlyingType( vrlColumn.Property.PropertyType ) ??
              vrlColumn.Property.PropertyType;

          // Every query built here selects Date, so this column is always present when the reader
          // comes from one of them.
          vrlColumn.Property.SetValue( vrpObject, Convert.ChangeType( vrpDataReader["Date"], vrlType ), null );
        }
      }
    }

    private bool HasColumn( IDataReader vrpDataReader, string vrpColumnName )
    {
      for ( var i = 0; i < vrpDataReader.FieldCount; i++ )
      {
        // The comparison ignores case, so a field named "id" also counts.
        if ( vrpDataReader.GetName( i ).Equals( vrpColumnName, StringComparison.InvariantCultureIgnoreCase ) )
          return true;
      }

      return false;
    }
  }
}
