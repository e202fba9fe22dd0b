/*
 * Names the standard audit columns by joining a table prefix with fixed fragments and maps each
 * one to a fixed property name on T. With prefix "p_" this gives names such as "p_us_idins",
 * "p_usnameupd", "p_dateins" and "p_timestamp". The Is… methods recognise a column by comparing
 * its Name with the same concatenation, which is how Cl_SaveUpdateQueryManager decides how to fill
 * each column.
 */
using System.Collections.Generic;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
  public class Cl_TypicalColumnManager<T>
  {
    private readonly string _columnPrefix;

    private const string UserId = "us_id";
    private const string UserName = "usname";
    private const string UserDate = "date";
    private const string Insert = "ins";
    private const string Update = "upd";
    private const string TimeStamp = "timestamp";

    public Cl_TypicalColumnManager( string vrpColumnPrefix )
    {
      _columnPrefix = vrpColumnPrefix;
    }

    /// <summary>
    /// An iterator, so each enumeration creates new Cl_Column objects. Property is null when T has
    /// no property of that name.
    /// </summary>
    public IEnumerable<Cl_Column> CreateUserInsertColumns()
    {
      yield return new Cl_Column() { Name = _columnPrefix + UserId + Insert, Property = typeof( T ).GetProperty( "UserIdInsert" ) };
      yield return new Cl_Column() { Name = _columnPrefix + UserName + Insert, Property = typeof( T ).GetProperty( "UserNameInsert" ) };
      yield return new Cl_Column() { Name = _columnPrefix + UserDate + Insert, Property = typeof( T ).GetProperty( "DateInsert" ) };
    }

    public IEnumerable<Cl_Column> CreateUserUpdateColumns()
    {
      yield return new Cl_Column() { Name = _columnPrefix + UserId + Update, Property = typeof( T ).GetProperty( "UserIdUpdate" ) };
      yield return new Cl_Column() { Name = _columnPrefix + UserName + Update, Property = typeof( T ).GetProperty( "UserNameUpdate" ) };
      yield return new Cl_Column() { Name = _columnPrefix + UserDate + Update, Property = typeof( T ).GetProperty( "DateUpdate" ) };
    }

    public Cl_Column CreateTimestampColumn()
    {
      // Only the name is set; this column has no Property.
      return new Cl_Column() { Name = _columnPrefix + TimeStamp };
    }

    public bool IsUserIdInsertColumn( Cl_Column vrpColumn )
    {
      // The == comparison is ordinal and case-sensitive, so the name must match the prefix and
      // fragments exactly.
      return vrpColumn.Name == _columnPrefix + UserId + Insert;
    }

    public bool IsUserIdUpdateColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + UserId + Update;
    }

    public bool IsUserNameInsertColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + UserName + Insert;
    }

    public bool IsUserNameUpdateColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + UserName + Update;
    }

    public bool IsDateInsertColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + UserDate + Insert;
    }

    public bool IsDateUpdateColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + UserDate + Update;
    }

    public bool IsTimestampColumn( Cl_Column vrpColumn )
    {
      return vrpColumn.Name == _columnPrefix + TimeStamp;
    }
  }
}
