// Part of the stand-in for the ERP's SQL Server database (see TdsServer.cs): one client connection.
// It cuts the byte stream into TDS packets, either plain or inside SMP frames (the MARS session
// layer: 16-byte SYN/ACK/FIN/DATA headers with SID, SeqNum and Wndw), reassembles each session's
// request up to EOM and answers PRELOGIN (no TLS), LOGIN7, SQL batches, RPC calls, transaction
// requests and attentions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Tds
    {
        // Polish_CI_AS: LCID 0x0415 with IgnoreCase, IgnoreKana and IgnoreWidth, sort id 0.
        internal static readonly byte[] Collation = { 0x15, 0x04, 0xD0, 0x00, 0x00 };

        internal static void WriteBVarChar(BinaryWriter vrpWriter, string vrpText)
        {
            vrpWriter.Write((byte)vrpText.Length);
            vrpWriter.Write(Encoding.Unicode.GetBytes(vrpText));
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        internal static void WriteDone(BinaryWriter vrpWriter, byte vrpToken, int vrpStatus, int vrpCurCmd, long vrpCount)
        {
            vrpWriter.Write(vrpToken);
            vrpWriter.Write((ushort)vrpStatus);
            vrpWriter.Write((ushort)vrpCurCmd);
            vrpWriter.Write(vrpCount);
        }

        /// <summary>A token whose body starts with its USHORT length (ENVCHANGE, LOGINACK, ERROR).</summary>
        internal static void WriteToken(BinaryWriter vrpWriter, byte vrpToken, Action<BinaryWriter> vrpBody)
        {
            MemoryStream lcs_Body = new MemoryStream();
            vrpBody(new BinaryWriter(lcs_Body));
            vrpWriter.Write(vrpToken);
            vrpWriter.Write((ushort)lcs_Body.Length);
            vrpWriter.Write(lcs_Body.ToArray());
        }
    }

    internal sealed class TdsConnection
    {
        private const int DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
        private const int CMD_SELECT = 0xC1, CMD_UPDATE = 0xC5, CMD_EXECUTE = 0xE0;
        private static readonly string[] sarr_ProcIdNames = { "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
            "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec",
            "sp_prepexecrpc", "sp_unprepare" };
        private static readonly Regex src_Exec = new Regex(@"^\s*exec(ute)?\s+(@\w+\s*=\s*)?(?<name>[\[\]\w\.]+)", RegexOptions.IgnoreCase);
        private static long slng_LastTransaction;

        /// <summary>One TDS conversation: the plain one (Sid -1) or one SMP session.</summary>
        private sealed class ClS_Session
        {
            internal int Sid = -1;
            internal MemoryStream Input = new MemoryStream();
            internal MemoryStream Message = new MemoryStream();
            internal bool Started, Reset;
            internal byte Type, PacketId;
            internal uint Received, Sent;
        }

        private sealed class ClS_Param
        {
            internal string Name, Text;
            internal byte Status;
            internal int TypeStart, TypeEnd, ValueEnd;
        }

        private readonly TdsServer mcl_Server;
        private readonly Stream mst_Stream;
        private readonly Dictionary<int, ClS_Session> mdc_Sessions = new Dictionary<int, ClS_Session>();
        private int mint_PacketSize = 4096;
        private long mlng_Transaction;
        private string mstr_TransactionName;

        internal TdsConnection(TdsServer vrpServer, Stream vrpStream)
        {
            mcl_Server = vrpServer;
            mst_Stream = vrpStream;
        }

        internal void Run()
        {
            ClS_Session lcs_Plain = new ClS_Session();
            byte[] lcb_Header = new byte[16];
            try
            {
                while (ReadFull(lcb_Header, 0, 1))
                {
                    if (lcb_Header[0] == 0x53)
                    {
                        // SMP frame: SMID 0x53, flags, SID, length (with header), SeqNum, Wndw.
                        if (!ReadFull(lcb_Header, 1, 15))
                            return;
                        byte lcb_Flags = lcb_Header[1];
                        int lci_Sid = BitConverter.ToUInt16(lcb_Header, 2);
                        byte[] lcb_Payload = new byte[BitConverter.ToInt32(lcb_Header, 4) - 16];
                        if (!ReadFull(lcb_Payload, 0, lcb_Payload.Length))
                            return;
                        ClS_Session lcs_Session;
                        if (!mdc_Sessions.TryGetValue(lci_Sid, out lcs_Session))
                            mdc_Sessions[lci_Sid] = lcs_Session = new ClS_Session { Sid = lci_Sid };
                        if ((lcb_Flags & 0x04) != 0)
                            mdc_Sessions.Remove(lci_Sid);
                        else if ((lcb_Flags & 0x08) != 0)
                            Feed(lcs_Session, lcb_Payload);
                    }
                    else
                    {
                        if (!ReadFull(lcb_Header, 1, 7))
                            return;
                        byte[] lcb_Packet = new byte[lcb_Header[2] << 8 | lcb_Header[3]];
                        Array.Copy(lcb_Header, lcb_Packet, 8);
                        if (!ReadFull(lcb_Packet, 8, lcb_Packet.Length - 8))
                            return;
                        OnPacket(lcs_Plain, lcb_Packet);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away, the server was disposed, or the framing broke: drop the connection.
            }
        }

        private bool ReadFull(byte[] vrpBuffer, int vrpOffset, int vrpCount)
        {
            while (vrpCount > 0)
            {
                int lci_Read = mst_Stream.Read(vrpBuffer, vrpOffset, vrpCount);
                if (lci_Read <= 0)
                    return false;
                vrpOffset += lci_Read;
                vrpCount -= lci_Read;
            }
            return true;
        }

        /// <summary>Takes the data of one SMP DATA frame and handles each whole TDS packet in it.</summary>
        private void Feed(ClS_Session vrpSession, byte[] vrpData)
        {
            vrpSession.Received++;
            vrpSession.Input.Write(vrpData, 0, vrpData.Length);
            byte[] lcb_Buffer = vrpSession.Input.ToArray();
            int lci_Pos = 0;
            while (lcb_Buffer.Length - lci_Pos >= 8 && lcb_Buffer.Length - lci_Pos >= (lcb_Buffer[lci_Pos + 2] << 8 | lcb_Buffer[lci_Pos + 3]))
            {
                int lci_Length = lcb_Buffer[lci_Pos + 2] << 8 | lcb_Buffer[lci_Pos + 3];
                OnPacket(vrpSession, lcb_Buffer.Skip(lci_Pos).Take(lci_Length).ToArray());
                lci_Pos += lci_Length;
            }
            vrpSession.Input = new MemoryStream();
            vrpSession.Input.Write(lcb_Buffer, lci_Pos, lcb_Buffer.Length - lci_Pos);
            // A request still incomplete: open the client's send window for its next packets.
            if (vrpSession.Started || vrpSession.Input.Length > 0)
            {
                MemoryStream lcs_Ack = new MemoryStream();
                WriteSmp(lcs_Ack, vrpSession, 0x02, new byte[0]);
                mst_Stream.Write(lcs_Ack.ToArray(), 0, (int)lcs_Ack.Length);
            }
        }

        private void OnPacket(ClS_Session vrpSession, byte[] vrpPacket)
        {
            byte lcb_Type = vrpPacket[0], lcb_Status = vrpPacket[1];
            MemoryStream lcs_Response = new MemoryStream();
            BinaryWriter lcw_Writer = new BinaryWriter(lcs_Response);
            if (lcb_Type == 0x06)
            {
                // Attention: the answer to the cancelled request is already sent, so only confirm it.
                vrpSession.Message.SetLength(0);
                vrpSession.Started = false;
                Tds.WriteDone(lcw_Writer, 0xFD, DONE_ATTN, 0, 0);
                Reply(vrpSession, lcs_Response.ToArray());
                return;
            }
            if (!vrpSession.Started)
            {
                vrpSession.Started = true;
                vrpSession.Type = lcb_Type;
                vrpSession.Reset = (lcb_Status & 0x18) != 0;
            }
            vrpSession.Message.Write(vrpPacket, 8, vrpPacket.Length - 8);
            if ((lcb_Status & 0x01) == 0)
                return;
            byte[] lcb_Message = vrpSession.Message.ToArray();
            vrpSession.Message.SetLength(0);
            vrpSession.Started = false;
            try
            {
                // Here the reset is only acknowledged: nothing held by this connection is cleared,
                // including the transaction descriptor. SQL Server resets the session's state
                // before running the request.
                if (vrpSession.Reset)
                    lcw_Writer.Write(new byte[] { 0xE3, 3, 0, 18, 0, 0 });   // ENVCHANGE reset connection ack
                switch (vrpSession.Type)
                {
                    case 0x12: Prelogin(lcb_Message, lcw_Writer); break;
                    case 0x10: Login(lcb_Message, lcw_Writer); break;
                    case 0x01: Batch(lcb_Message, lcw_Writer); break;
                    case 0x03: Rpc(lcb_Message, lcw_Writer); break;
                    case 0x0E: Transaction(lcb_Message, lcw_Writer); break;
                    // Other request types, such as a bulk load, get only a DONE here, and nothing
                    // they carry is kept. SQL Server processes each of them.
                    default: Tds.WriteDone(lcw_Writer, 0xFD, 0, 0, 0); break;
                }
            }
            catch (Exception ex)
            {
                lcs_Response.SetLength(0);
                // Any exception while answering is reported as error 50000, class 16, with the
                // exception's message. SQL Server would report the error number that belongs to
                // the actual cause.
                Tds.WriteToken(lcw_Writer, 0xAA, b =>
                {
                    b.Write(50000);                 // Number
                    b.Write((byte)1);               // State
                    b.Write((byte)16);              // Class
                    string lcs_Message = "SQL Server stand-in: " + ex.Message;
                    b.Write((ushort)lcs_Message.Length);
                    b.Write(Encoding.Unicode.GetBytes(lcs_Message));
                    Tds.WriteBVarChar(b, "standin");
                    Tds.WriteBVarChar(b, "");
                    b.Write(0);                     // LineNumber
                });
                Tds.WriteDone(lcw_Writer, 0xFD, DONE_ERROR, 0, 0);
            }
            Reply(vrpSession, lcs_Response.ToArray());
        }

        /// <summary>Sends a reply as type 4 packets of the negotiated size, in SMP DATA frames for a session.</summary>
        private void Reply(ClS_Session vrpSession, byte[] vrpData)
        {
            MemoryStream lcs_Out = new MemoryStream();
            int lci_Offset = 0;
            do
            {
                int lci_Count = Math.Min(mint_PacketSize - 8, vrpData.Length - lci_Offset);
                byte[] lcb_Packet = new byte[lci_Count + 8];
                lcb_Packet[0] = 0x04;
                lcb_Packet[1] = (byte)(lci_Offset + lci_Count >= vrpData.Length ? 0x01 : 0x00);
                lcb_Packet[2] = (byte)(lcb_Packet.Length >> 8);
                lcb_Packet[3] = (byte)lcb_Packet.Length;
                lcb_Packet[5] = 51;                 // SPID
                lcb_Packet[6] = ++vrpSession.PacketId;
                Array.Copy(vrpData, lci_Offset, lcb_Packet, 8, lci_Count);
                if (vrpSession.Sid >= 0)
                    WriteSmp(lcs_Out, vrpSession, 0x08, lcb_Packet);
                else
                    lcs_Out.Write(lcb_Packet, 0, lcb_Packet.Length);
                lci_Offset += lci_Count;
            } while (lci_Offset < vrpData.Length);
            mst_Stream.Write(lcs_Out.ToArray(), 0, (int)lcs_Out.Length);
        }

        private static void WriteSmp(MemoryStream vrpOut, ClS_Session vrpSession, byte vrpFlags, byte[] vrpPayload)
        {
            BinaryWriter lcw_Writer = new BinaryWriter(vrpOut);
            lcw_Writer.Write((byte)0x53);
            lcw_Writer.Write(vrpFlags);
            lcw_Writer.Write((ushort)vrpSession.Sid);
            lcw_Writer.Write(16 + vrpPayload.Length);
            lcw_Writer.Write(vrpFlags == 0x08 ? ++vrpSession.Sent : vrpSession.Sent);
            lcw_Writer.Write(vrpSession.Received + 4);   // Wndw: the client may send 4 packets ahead
            lcw_Writer.Write(vrpPayload);
        }

        private void Prelogin(byte[] vrpMessage, BinaryWriter vrpWriter)
        {
            byte lcb_Mars = 0;
            for (int i = 0; i < vrpMessage.Length && vrpMessage[i] != 0xFF; i += 5)
            {
                if (vrpMessage[i] == 4)
                    lcb_Mars = vrpMessage[vrpMessage[i + 1] << 8 | vrpMessage[i + 2]];
            }
            // VERSION, ENCRYPTION (0x02: not supported, so no TLS), INSTOPT, MARS; then their data.
            vrpWriter.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, lcb_Mars });
        }

        private void Login(byte[] vrpMessage, BinaryWriter vrpWriter)
        {
            int lci_Size = BitConverter.ToInt32(vrpMessage, 8);
            mint_PacketSize = lci_Size >= 512 && lci_Size <= 32767 ? lci_Size : 4096;
            // LOGIN7's user, password, database and language are never read here, so every login
            // succeeds and the database change always names master. SQL Server authenticates the
            // login, refuses a wrong one with an error, and switches to the database the client
            // asked for.
            Tds.WriteToken(vrpWriter, 0xE3, b => { b.Write((byte)1); Tds.WriteBVarChar(b, "inMobilus"); Tds.WriteBVarChar(b, "master"); });
            Tds.WriteToken(vrpWriter, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Tds.Collation); b.Write((byte)0); });
            // LOGINACK always reports TDS 7.4 here, whatever version the client's LOGIN7 asks for.
            // SQL Server answers with the version the two sides agree on.
            Tds.WriteToken(vrpWriter, 0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });  // TDS 7.4
                Tds.WriteBVarChar(b, "Microsoft SQL Server");
                b.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Tds.WriteToken(vrpWriter, 0xE3, b => { b.Write((byte)4); Tds.WriteBVarChar(b, mint_PacketSize.ToString(CultureInfo.InvariantCulture)); Tds.WriteBVarChar(b, "4096"); });
            Tds.WriteDone(vrpWriter, 0xFD, 0, 0, 0);
        }

        private static int SkipAllHeaders(byte[] vrpMessage)
        {
            int lci_Total = vrpMessage.Length >= 4 ? BitConverter.ToInt32(vrpMessage, 0) : 0;
            return lci_Total >= 4 && lci_Total <= vrpMessage.Length ? lci_Total : 0;
        }

        private static string ExecName(string vrpText)
        {
            Match lcm_Match = src_Exec.Match(vrpText ?? "");
            return lcm_Match.Success ? lcm_Match.Groups["name"].Value : null;
        }

        /// <summary>Writes the data file's rows, if any, and returns their count (also the rows affected).</summary>
        private static int WriteData(ClS_ProcedureData vrpData, BinaryWriter vrpWriter)
        {
            if (vrpData == null || !vrpData.HasResult)
                return 0;
            vrpData.Write(vrpWriter);
            Tds.WriteDone(vrpWriter, 0xFF, DONE_MORE | DONE_COUNT, CMD_SELECT, vrpData.Rows.Count);
            return vrpData.Rows.Count;
        }

        /// <summary>
        /// Each statement of a text that is no "exec" (split at ';' outside quotes) that a data
        /// file's SQL text answers gets that file's rows, in order, whatever its first word.
        /// </summary>
        private int WriteStatements(string vrpText, BinaryWriter vrpWriter)
        {
            int lci_Rows = 0;
            foreach (string lcs_Statement in Regex.Split(vrpText, ";(?=(?:[^']*'[^']*')*[^']*$)"))
                lci_Rows += WriteData(mcl_Server.FindText(lcs_Statement), vrpWriter);
            return lci_Rows;
        }

        private void Batch(byte[] vrpMessage, BinaryWriter vrpWriter)
        {
            int lci_Pos = SkipAllHeaders(vrpMessage);
            string lcs_Text = Encoding.Unicode.GetString(vrpMessage, lci_Pos, vrpMessage.Length - lci_Pos).Trim();
            mcl_Server.LogCall(lcs_Text);
            string lcs_Procedure = ExecName(lcs_Text);
            // Nothing is executed here. A batch gets rows only from a data file found by the
            // exec'd procedure's name or by a statement's text. Any other batch gets no rows and a
            // count of 0, whereas SQL Server runs every statement.
            int lci_Rows = lcs_Procedure == null ? WriteStatements(lcs_Text, vrpWriter) : WriteData(mcl_Server.FindData(lcs_Procedure), vrpWriter);
            bool lcb_Select = lcs_Text.StartsWith("select", StringComparison.OrdinalIgnoreCase);
            // One final DONE carries the total of all rows written. Its command is SELECT only
            // when the batch text starts with select. SQL Server sends a DONE for each statement,
            // with that statement's own count.
            Tds.WriteDone(vrpWriter, 0xFD, DONE_COUNT, lcb_Select ? CMD_SELECT : CMD_UPDATE, lci_Rows);
        }

        private void Rpc(byte[] vrpMessage, BinaryWriter vrpWriter)
        {
            int lci_Pos = SkipAllHeaders(vrpMessage);
            while (lci_Pos < vrpMessage.Length)
            {
                string lcs_Name;
                int lci_NameLength = BitConverter.ToUInt16(vrpMessage, lci_Pos);
                lci_Pos += 2;
                if (lci_NameLength == 0xFFFF)
                {
                    int lci_ProcId = BitConverter.ToUInt16(vrpMessage, lci_Pos);
                    lcs_Name = lci_ProcId < sarr_ProcIdNames.Length ? sarr_ProcIdNames[lci_ProcId] : "procid " + lci_ProcId;
                    lci_Pos += 2;
                }
                else
                {
                    lcs_Name = Encoding.Unicode.GetString(vrpMessage, lci_Pos, lci_NameLength * 2);
                    lci_Pos += lci_NameLength * 2;
                }
                lci_Pos += 2;   // OptionFlags
                List<ClS_Param> lcl_Params = new List<ClS_Param>();
                while (lci_Pos < vrpMessage.Length && vrpMessage[lci_Pos] != 0xFF && vrpMessage[lci_Pos] != 0xFE && vrpMessage[lci_Pos] != 0x80)
                    lcl_Params.Add(ReadParam(vrpMessage, ref lci_Pos));
                bool lcb_More = lci_Pos < vrpMessage.Length;
                lci_Pos++;

                // sp_executesql: @stmt, @params, then the statement's own parameters.
                bool lcb_ExecuteSql = lcs_Name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && lcl_Params.Count > 0;
                string lcs_Line = lcb_ExecuteSql ? lcl_Params[0].Text : lcs_Name;
                string lcs_Values = string.Join(", ", lcl_Params.Skip(lcb_ExecuteSql ? 2 : 0).Select(p => p.Name + "=" + p.Text));
                mcl_Server.LogCall(lcs_Values.Length > 0 ? lcs_Line + " " + lcs_Values : lcs_Line);

                // An sp_executesql text that is no "exec" answers by its statements.
                string lcs_Procedure = lcb_ExecuteSql ? ExecName(lcs_Line) : lcs_Name;
                ClS_ProcedureData lcd_Data = mcl_Server.FindData(lcs_Procedure);
                int lci_Rows = lcs_Procedure == null ? WriteStatements(lcs_Line, vrpWriter) : WriteData(lcd_Data, vrpWriter);
                // The return status is always 0 here. SQL Server returns the value the procedure's
                // RETURN gave.
                vrpWriter.Write((byte)0x79);    // RETURNSTATUS 0
                vrpWriter.Write(0);
                for (int i = 0; i < lcl_Params.Count; i++)
                {
                    ClS_Param lcp_Param = lcl_Params[i];
                    if ((lcp_Param.Status & 0x01) == 0)
                        continue;
                    // RETURNVALUE: the value the data file sets, else the output parameter as sent, same name and TYPE_INFO.
                    vrpWriter.Write((byte)0xAC);
                    vrpWriter.Write((ushort)i);
                    Tds.WriteBVarChar(vrpWriter, lcp_Param.Name);
                    vrpWriter.Write((byte)0x01);
                    vrpWriter.Write(0u);
                    vrpWriter.Write((ushort)0);
                    // An output parameter's value comes from the data file or is echoed as the
                    // client sent it, since no procedure runs here to compute it as in SQL Server.
                    if (lcd_Data == null || !lcd_Data.WriteOutput(vrpWriter, lcp_Param.Name))
                        vrpWriter.Write(vrpMessage, lcp_Param.TypeStart, lcp_Param.ValueEnd - lcp_Param.TypeStart);
                }
                Tds.WriteDone(vrpWriter, 0xFE, DONE_COUNT | (lcb_More ? DONE_MORE : 0), CMD_EXECUTE, lci_Rows);
            }
        }

        private void Transaction(byte[] vrpMessage, BinaryWriter vrpWriter)
        {
            int lci_Pos = SkipAllHeaders(vrpMessage);
            int lci_Request = BitConverter.ToUInt16(vrpMessage, lci_Pos);
            lci_Pos += lci_Request == 5 ? 3 : 2;    // RequestType, and the isolation level of a begin
            // The name's length byte counts bytes here, not characters.
            string lcs_Name = lci_Pos < vrpMessage.Length ? Encoding.Unicode.GetString(vrpMessage, lci_Pos + 1, vrpMessage[lci_Pos]) : "";
            if (lci_Request == 5)
            {
                // TM_BEGIN_XACT: ENVCHANGE 8 hands the client its transaction descriptor.
                mlng_Transaction = Interlocked.Increment(ref slng_LastTransaction);
                mstr_TransactionName = lcs_Name;
                // The descriptor comes from a counter shared by all connections and stands for no
                // real work: nothing is held or undone later. In SQL Server, a rollback undoes the
                // transaction's changes.
                Tds.WriteToken(vrpWriter, 0xE3, b => { b.Write((byte)8); b.Write((byte)8); b.Write(mlng_Transaction); b.Write((byte)0); });
            }
            else if ((lci_Request == 7 || lci_Request == 8) && mlng_Transaction != 0
                && (lci_Request == 7 || lcs_Name.Length == 0 || lcs_Name.Equals(mstr_TransactionName, StringComparison.OrdinalIgnoreCase)))
            {
                // TM_COMMIT_XACT / TM_ROLLBACK_XACT of the whole transaction (a rollback to a save point keeps it): ENVCHANGE 9 / 10.
                Tds.WriteToken(vrpWriter, 0xE3, b => { b.Write((byte)(lci_Request == 7 ? 9 : 10)); b.Write((byte)0); b.Write((byte)8); b.Write(mlng_Transaction); });
                mlng_Transaction = 0;
            }
            // A commit or rollback with no transaction open, or a rollback naming another
            // transaction, gets only this DONE here. SQL Server reports an error for a commit or
            // rollback with no open transaction.
            Tds.WriteDone(vrpWriter, 0xFD, 0, 0, 0);
        }

        /// <summary>Reads one RPC parameter: name, status, TYPE_INFO and value, kept as text for the log.</summary>
        private static ClS_Param ReadParam(byte[] vrpMessage, ref int vrpPos)
        {
            ClS_Param lcp_Param = new ClS_Param();
            int lci_NameLength = vrpMessage[vrpPos++];
            lcp_Param.Name = Encoding.Unicode.GetString(vrpMessage, vrpPos, lci_NameLength * 2);
            vrpPos += lci_NameLength * 2;
            lcp_Param.Status = vrpMessage[vrpPos++];
            lcp_Param.TypeStart = vrpPos;
            byte lcb_Type = vrpMessage[vrpPos++];
            int lci_LengthKind;     // 0 fixed, 1 byte, 2 ushort, 4 int, 8 PLP
            int lci_Fixed = 0;
            byte lcb_Scale = 0;
            byte[] lcb_Collation = null;
            switch (lcb_Type)
            {
                case 0x1F: lci_LengthKind = 0; break;
                case 0x30: case 0x32: lci_LengthKind = 0; lci_Fixed = 1; break;
                case 0x34: lci_LengthKind = 0; lci_Fixed = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: lci_LengthKind = 0; lci_Fixed = 4; break;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: lci_LengthKind = 0; lci_Fixed = 8; break;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: lci_LengthKind = 1; vrpPos++; break;
                case 0x6A: case 0x6C: lci_LengthKind = 1; lcb_Scale = vrpMessage[vrpPos + 2]; vrpPos += 3; break;
                case 0x28: lci_LengthKind = 1; break;
                case 0x29: case 0x2A: case 0x2B: lci_LengthKind = 1; lcb_Scale = vrpMessage[vrpPos++]; break;
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    lci_LengthKind = BitConverter.ToUInt16(vrpMessage, vrpPos) == 0xFFFF ? 8 : 2;
                    vrpPos += 2;
                    if (lcb_Type != 0xA5 && lcb_Type != 0xAD)
                    {
                        lcb_Collation = vrpMessage.Skip(vrpPos).Take(5).ToArray();
                        vrpPos += 5;
                    }
                    break;
                case 0x22: case 0x23: case 0x63:
                    lci_LengthKind = 4;
                    vrpPos += 4;
                    if (lcb_Type != 0x22)
                    {
                        lcb_Collation = vrpMessage.Skip(vrpPos).Take(5).ToArray();
                        vrpPos += 5;
                    }
                    break;
                case 0xF1:
                    lci_LengthKind = 8;
                    if (vrpMessage[vrpPos++] == 1)
                    {
                        vrpPos += 1 + vrpMessage[vrpPos] * 2;
                        vrpPos += 1 + vrpMessage[vrpPos] * 2;
                        vrpPos += 2 + BitConverter.ToUInt16(vrpMessage, vrpPos) * 2;
                    }
                    break;
                default:
                    // Parameter types not listed above, such as sql_variant or a table-valued
                    // parameter, make the whole request fail with the error written in OnPacket.
                    // SQL Server accepts them.
                    throw new NotSupportedException("parameter " + lcp_Param.Name + " has unsupported type 0x" + lcb_Type.ToString("X2"));
            }
            lcp_Param.TypeEnd = vrpPos;

            byte[] lcb_Value = null;
            int lci_Length;
            switch (lci_LengthKind)
            {
                case 0: lci_Length = lci_Fixed; break;
                case 1: lci_Length = vrpMessage[vrpPos++]; break;
                case 2:
                    lci_Length = BitConverter.ToUInt16(vrpMessage, vrpPos);
                    vrpPos += 2;
                    if (lci_Length == 0xFFFF)
                        lci_Length = -1;
                    break;
                case 4:
                    lci_Length = BitConverter.ToInt32(vrpMessage, vrpPos);
                    vrpPos += 4;
                    break;
                default:
                    lci_Length = -1;
                    ulong lcu_Total = BitConverter.ToUInt64(vrpMessage, vrpPos);
                    vrpPos += 8;
                    if (lcu_Total != ulong.MaxValue)
                    {
                        MemoryStream lcs_Chunks = new MemoryStream();
                        for (int lci_Chunk; (lci_Chunk = BitConverter.ToInt32(vrpMessage, vrpPos)) != 0; vrpPos += lci_Chunk)
                        {
                            vrpPos += 4;
                            lcs_Chunks.Write(vrpMessage, vrpPos, lci_Chunk);
                        }
                        vrpPos += 4;
                        lcb_Value = lcs_Chunks.ToArray();
                    }
                    break;
            }
            if (lci_Length >= 0 && !(lci_LengthKind == 1 && lci_Length == 0) && !(lci_LengthKind == 0 && lci_Fixed == 0))
                lcb_Value = vrpMessage.Skip(vrpPos).Take(lci_Length).ToArray();
            if (lci_Length > 0)
                vrpPos += lci_Length;
            lcp_Param.ValueEnd = vrpPos;
            lcp_Param.Text = lcb_Value == null ? "NULL" : FormatValue(lcb_Type, lcb_Scale, lcb_Collation, lcb_Value);
            return lcp_Param;
        }

        private static string FormatValue(byte vrpType, byte vrpScale, byte[] vrpCollation, byte[] vrpValue)
        {
            CultureInfo lcc_Inv = CultureInfo.InvariantCulture;
            switch (vrpType)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    long lcl_Int = vrpValue.Length == 1 ? vrpValue[0] : vrpValue.Length == 2 ? BitConverter.ToInt16(vrpValue, 0)
                        : vrpValue.Length == 4 ? BitConverter.ToInt32(vrpValue, 0) : BitConverter.ToInt64(vrpValue, 0);
                    return lcl_Int.ToString(lcc_Inv);
                case 0x32: case 0x68:
                    return vrpValue[0] != 0 ? "1" : "0";
                case 0x3B: case 0x3E: case 0x6D:
                    return (vrpValue.Length == 4 ? BitConverter.ToSingle(vrpValue, 0) : BitConverter.ToDouble(vrpValue, 0)).ToString("R", lcc_Inv);
                case 0x3C: case 0x7A: case 0x6E:
                    long lcl_Money = vrpValue.Length == 4 ? BitConverter.ToInt32(vrpValue, 0)
                        : ((long)BitConverter.ToInt32(vrpValue, 0) << 32) | BitConverter.ToUInt32(vrpValue, 4);
                    return (lcl_Money / 10000m).ToString(lcc_Inv);
                case 0x3A: case 0x3D: case 0x6F:
                    DateTime lcd_Date = vrpValue.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(vrpValue, 0)).AddMinutes(BitConverter.ToUInt16(vrpValue, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(vrpValue, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(vrpValue, 4) / 0.3));
                    return FormatDate(lcd_Date);
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    int lci_TimeLength = vrpType == 0x28 ? 0 : vrpScale <= 2 ? 3 : vrpScale <= 4 ? 4 : 5;
                    long lcl_Time = 0;
                    for (int i = lci_TimeLength - 1; i >= 0; i--)
                        lcl_Time = lcl_Time << 8 | vrpValue[i];
                    DateTime lcd_Day = vrpType == 0x29 ? DateTime.MinValue
                        : DateTime.MinValue.AddDays(vrpValue[lci_TimeLength] | vrpValue[lci_TimeLength + 1] << 8 | vrpValue[lci_TimeLength + 2] << 16);
                    return FormatDate(lcd_Day.AddTicks(lcl_Time * (long)Math.Pow(10, 7 - vrpScale)));
                case 0x6A: case 0x6C:
                    int[] lcarr_Data = new int[4];
                    Buffer.BlockCopy(vrpValue, 1, lcarr_Data, 0, vrpValue.Length - 1);
                    return new System.Data.SqlTypes.SqlDecimal(38, vrpScale, vrpValue[0] == 1, lcarr_Data).ToString();
                case 0x24:
                    return new Guid(vrpValue).ToString();
                case 0xA7: case 0xAF: case 0x23:
                    return CodePage(vrpCollation).GetString(vrpValue);
                case 0xE7: case 0xEF: case 0x63: case 0xF1:
                    return Encoding.Unicode.GetString(vrpValue);
                default:
                    return "0x" + BitConverter.ToString(vrpValue).Replace("-", "");
            }
        }

        private static string FormatDate(DateTime vrpDate)
        {
            return vrpDate.ToString(vrpDate.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The ANSI code page of a collation's LCID (1250 for Polish), 1252 when unknown.</summary>
        private static Encoding CodePage(byte[] vrpCollation)
        {
            try
            {
                int lci_Lcid = vrpCollation[0] | vrpCollation[1] << 8 | (vrpCollation[2] & 0x0F) << 16;
                return Encoding.GetEncoding(vrpCollation[4] != 0 ? 1252 : CultureInfo.GetCultureInfo(lci_Lcid).TextInfo.ANSICodePage);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(1252);
            }
        }
    }
}
