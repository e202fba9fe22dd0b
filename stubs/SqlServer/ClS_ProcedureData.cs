// Part of the stand-in for the ERP's SQL Server database (see TdsServer.cs): the rows one stored
// procedure returns, read from the data folder. File "<procedure name>.txt", UTF-8, tab-separated;
// first line the columns as name:type (int, bigint, smallint, tinyint, decimal, float, nvarchar,
// varchar, datetime, bit, varbinary as hex), then one row per line; the literal NULL is a null;
// datetime as yyyy-MM-dd HH:mm:ss. A column named "@name" holds no rows: its first row's value is
// what the procedure sets in its output parameter @name. A file whose first line is "-- <text>"
// holds the rows of every statement that contains that piece of SQL text (see Text).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class ClS_ProcedureData
    {
        private string[] marr_Names;
        private string[] marr_Types;
        private byte[] marr_Scales;
        private bool[] marr_Max;
        internal readonly List<object[]> Rows = new List<object[]>();

        /// <summary>The SQL text the file answers, folded by Fold; null for a procedure's file.</summary>
        internal string Text { get; private set; }

        /// <summary>Lower case, each run of white space one space, trimmed: how SQL texts are compared.</summary>
        internal static string Fold(string vrpText)
        {
            return Regex.Replace(vrpText, @"\s+", " ").Trim().ToLowerInvariant();
        }

        internal static ClS_ProcedureData Load(string vrpFile)
        {
            string[] lca_Lines = File.ReadAllLines(vrpFile, Encoding.UTF8).Where(l => l.Trim().Length > 0).ToArray();
            ClS_ProcedureData lcd_Data = new ClS_ProcedureData();
            if (lca_Lines[0].StartsWith("--"))
            {
                lcd_Data.Text = Fold(lca_Lines[0].Substring(2));
                lca_Lines = lca_Lines.Skip(1).ToArray();
            }
            string[] lca_Columns = lca_Lines[0].Split('\t');
            int lci_Count = lca_Columns.Length;
            lcd_Data.marr_Names = new string[lci_Count];
            lcd_Data.marr_Types = new string[lci_Count];
            lcd_Data.marr_Scales = new byte[lci_Count];
            lcd_Data.marr_Max = new bool[lci_Count];
            for (int i = 0; i < lci_Count; i++)
            {
                int lci_Colon = lca_Columns[i].LastIndexOf(':');
                if (lci_Colon < 0)
                    throw new InvalidDataException(Path.GetFileName(vrpFile) + ": column '" + lca_Columns[i] + "' has no ':type'");
                lcd_Data.marr_Names[i] = lca_Columns[i].Substring(0, lci_Colon).Trim();
                lcd_Data.marr_Types[i] = lca_Columns[i].Substring(lci_Colon + 1).Split('(')[0].Trim().ToLowerInvariant();
            }
            for (int r = 1; r < lca_Lines.Length; r++)
            {
                string[] lca_Fields = lca_Lines[r].Split('\t');
                object[] lco_Row = new object[lci_Count];
                for (int i = 0; i < lci_Count; i++)
                {
                    string lcs_Text = i < lca_Fields.Length ? lca_Fields[i] : "NULL";
                    lco_Row[i] = lcs_Text == "NULL" ? null : lcd_Data.Parse(i, lcs_Text, Path.GetFileName(vrpFile));
                }
                lcd_Data.Rows.Add(lco_Row);
            }
            return lcd_Data;
        }

        private object Parse(int vrpColumn, string vrpText, string vrpFile)
        {
            CultureInfo lcc_Inv = CultureInfo.InvariantCulture;
            switch (marr_Types[vrpColumn])
            {
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                    return long.Parse(vrpText.Trim(), lcc_Inv);
                case "decimal":
                    int lci_Dot = vrpText.IndexOf('.');
                    if (lci_Dot >= 0)
                        marr_Scales[vrpColumn] = (byte)Math.Max(marr_Scales[vrpColumn], vrpText.Trim().Length - lci_Dot - 1);
                    return decimal.Parse(vrpText.Trim(), NumberStyles.Float, lcc_Inv);
                case "float":
                    return double.Parse(vrpText.Trim(), NumberStyles.Float, lcc_Inv);
                case "nvarchar":
                case "varchar":
                    marr_Max[vrpColumn] |= vrpText.Length > 4000;
                    return vrpText;
                case "datetime":
                    return DateTime.ParseExact(vrpText.Trim(), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd" }, lcc_Inv, DateTimeStyles.None);
                case "bit":
                    return vrpText.Trim() == "1" || vrpText.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                case "varbinary":
                    string lcs_Hex = vrpText.Trim().StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? vrpText.Trim().Substring(2) : vrpText.Trim();
                    byte[] lcb_Bytes = new byte[lcs_Hex.Length / 2];
                    for (int i = 0; i < lcb_Bytes.Length; i++)
                        lcb_Bytes[i] = Convert.ToByte(lcs_Hex.Substring(i * 2, 2), 16);
                    marr_Max[vrpColumn] |= lcb_Bytes.Length > 8000;
                    return lcb_Bytes;
                default:
                    throw new InvalidDataException(vrpFile + ": unknown column type '" + marr_Types[vrpColumn] + "'");
            }
        }

        private int[] Columns { get { return Enumerable.Range(0, marr_Names.Length).Where(i => !marr_Names[i].StartsWith("@")).ToArray(); } }

        /// <summary>Whether the procedure returns rows (columns other than output values).</summary>
        internal bool HasResult { get { return Columns.Length > 0; } }

        /// <summary>Writes TYPE_INFO and the value of output parameter vrpName, if the file sets it.</summary>
        internal bool WriteOutput(BinaryWriter vrpWriter, string vrpName)
        {
            int lci_Column = Array.FindIndex(marr_Names, n => n.StartsWith("@") && n.Equals(vrpName, StringComparison.OrdinalIgnoreCase));
            if (lci_Column < 0 || Rows.Count == 0)
                return false;
            WriteType(vrpWriter, lci_Column);
            WriteValue(vrpWriter, lci_Column, Rows[0][lci_Column]);
            return true;
        }

        /// <summary>Writes COLMETADATA and one ROW token per row, all columns nullable.</summary>
        internal void Write(BinaryWriter vrpWriter)
        {
            vrpWriter.Write((byte)0x81);
            vrpWriter.Write((ushort)Columns.Length);
            foreach (int i in Columns)
            {
                vrpWriter.Write(0u);                // UserType
                // Every column is announced as nullable here, whatever its values are. SQL Server
                // announces each column's actual nullability.
                vrpWriter.Write((ushort)0x0001);    // Flags: nullable
                WriteType(vrpWriter, i);
                Tds.WriteBVarChar(vrpWriter, marr_Names[i]);
            }
            foreach (object[] lco_Row in Rows)
            {
                vrpWriter.Write((byte)0xD1);
                foreach (int i in Columns)
                    WriteValue(vrpWriter, i, lco_Row[i]);
            }
        }

        private void WriteType(BinaryWriter vrpWriter, int i)
        {
            switch (marr_Types[i])
            {
                case "int": vrpWriter.Write(new byte[] { 0x26, 4 }); break;
                case "bigint": vrpWriter.Write(new byte[] { 0x26, 8 }); break;
                case "smallint": vrpWriter.Write(new byte[] { 0x26, 2 }); break;
                case "tinyint": vrpWriter.Write(new byte[] { 0x26, 1 }); break;
                // Precision is always 38 here. The scale is the largest number of digits after the
                // point among the file's values in that column: for values 12.5 and 3.125 it is 3.
                // SQL Server sends the column's declared precision and scale.
                case "decimal": vrpWriter.Write(new byte[] { 0x6A, 17, 38, marr_Scales[i] }); break;
                case "float": vrpWriter.Write(new byte[] { 0x6D, 8 }); break;
                case "datetime": vrpWriter.Write(new byte[] { 0x6F, 8 }); break;
                case "bit": vrpWriter.Write(new byte[] { 0x68, 1 }); break;
                case "varbinary":
                    vrpWriter.Write((byte)0xA5);
                    vrpWriter.Write((ushort)(marr_Max[i] ? 0xFFFF : 8000));
                    break;
                default:
                    // Both varchar and nvarchar columns go out here as NVARCHAR with UTF-16
                    // values. Any length in brackets, such as varchar(20), was dropped by Load.
                    // The announced length is 8000 bytes, or max once any value is longer than
                    // 4000 characters. SQL Server sends a varchar column as VARCHAR in the
                    // collation's code page and announces the declared length.
                    vrpWriter.Write((byte)0xE7);
                    vrpWriter.Write((ushort)(marr_Max[i] ? 0xFFFF : 8000));
                    vrpWriter.Write(Tds.Collation);
                    break;
            }
        }

        private void WriteValue(BinaryWriter vrpWriter, int vrpColumn, object vrpValue)
        {
            string lcs_Type = marr_Types[vrpColumn];
            if (vrpValue == null)
            {
                if (lcs_Type == "varbinary" || lcs_Type == "nvarchar" || lcs_Type == "varchar")
                {
                    if (marr_Max[vrpColumn])
                        vrpWriter.Write(ulong.MaxValue);
                    else
                        vrpWriter.Write((ushort)0xFFFF);
                }
                else
                {
                    vrpWriter.Write((byte)0);
                }
                return;
            }
            switch (lcs_Type)
            {
                case "int": vrpWriter.Write((byte)4); vrpWriter.Write((int)(long)vrpValue); break;
                case "bigint": vrpWriter.Write((byte)8); vrpWriter.Write((long)vrpValue); break;
                case "smallint": vrpWriter.Write((byte)2); vrpWriter.Write((short)(long)vrpValue); break;
                case "tinyint": vrpWriter.Write((byte)1); vrpWriter.Write((byte)(long)vrpValue); break;
                case "float": vrpWriter.Write((byte)8); vrpWriter.Write((double)vrpValue); break;
                case "bit": vrpWriter.Write((byte)1); vrpWriter.Write((bool)vrpValue ? (byte)1 : (byte)0); break;
                case "decimal":
                    SqlDecimal lcd_Value = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)vrpValue), 38, marr_Scales[vrpColumn]);
                    vrpWriter.Write((byte)17);
                    vrpWriter.Write(lcd_Value.IsPositive ? (byte)1 : (byte)0);
                    foreach (int lci_Part in lcd_Value.Data)
                        vrpWriter.Write(lci_Part);
                    break;
                case "datetime":
                    DateTime lcd_Date = (DateTime)vrpValue;
                    vrpWriter.Write((byte)8);
                    vrpWriter.Write((lcd_Date.Date - new DateTime(1900, 1, 1)).Days);
                    vrpWriter.Write((uint)Math.Round(lcd_Date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    byte[] lcb_Bytes = vrpValue as byte[] ?? Encoding.Unicode.GetBytes((string)vrpValue);
                    if (marr_Max[vrpColumn])
                    {
                        vrpWriter.Write((ulong)lcb_Bytes.Length);
                        if (lcb_Bytes.Length > 0)
                        {
                            vrpWriter.Write(lcb_Bytes.Length);
                            vrpWriter.Write(lcb_Bytes);
                        }
                        vrpWriter.Write(0);
                    }
                    else
                    {
                        vrpWriter.Write((ushort)lcb_Bytes.Length);
                        vrpWriter.Write(lcb_Bytes);
                    }
                    break;
            }
        }
    }
}
