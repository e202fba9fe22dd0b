/*
 * Implements the RC4 stream cipher on strings in which each character stands for one Windows-1252
 * byte, plus hex helpers to carry those byte strings as text. pack turns hex digits into such a
 * byte string, and bin2hex does the reverse. Encrypt runs the key schedule and XORs the keystream
 * over the data. Decrypt simply calls Encrypt, because XOR with the same keystream undoes itself.
 */
using System;
using System.Text;


namespace eltaVio.Utilities
{
    public class RC4
    {
        private static int ord(char ch)
        {
            // Characters outside code page 1252 don't keep their value here, so the mapping is
            // one-to-one only for text built by chr, pack or plain ASCII.
            return Encoding.GetEncoding(1252).GetBytes(ch.ToString())[0];
        }

        private static char chr(int i)
        {
            byte[] bytes = new byte[] { (byte)i };
            return Encoding.GetEncoding(1252).GetString(bytes)[0];
        }

        // Pack a string of hex chars into 8bit bytes
        public static string pack(string packtype, string datastring)
        {
            int length = datastring.Length, i, j;

            // The array size is rounded up: five hex digits give three bytes, the last one from
            // the odd digit padded with '0'. For example, "abc" gives the bytes 0xab and 0xc0.
            byte[] bytes = new byte[length / 2 + length % 2];

            char[] chars = new char[2];

            for (i = 0, j = 0; i < length; i += 2)
            {
                chars[0] = datastring[i];
                if (length - i == 1)
                    chars[1] = '0';
                else
                    chars[1] = datastring[i + 1];

                string arg = new string(chars, 0, 2);

                try
                {
                    // j has already advanced when Byte.Parse throws, so a pair that isn't hex
                    // leaves a zero byte in its place.
                    bytes[j++] = Byte.Parse(arg, System.Globalization.NumberStyles.HexNumber);
                }
                catch { }
            }

            return Encoding.GetEncoding(1252).GetString(bytes);
        }

        public static string bin2hex(string bindata)
        {
            int i;
            byte[] todata = Encoding.GetEncoding(1252).GetBytes(bindata);
            string tostring = "";

            // Each character becomes one byte and then two lower-case hex digits; for example, "A"
            // gives "41".
            for (i = 0; i < todata.Length; i++)
                tostring = tostring + todata[i].ToString("x2");

            return tostring;
        }


        // Simple RC4 Cipher. Pass in a key (pwd) and the text we are encrypting (data).
        //  ispwdHex is set to true if the pwd is a hex string
        public static string Encrypt(string pwd, string data, bool ispwdHex)
        {
            if (ispwdHex)
                pwd = pack("H*", pwd);   // Decode the secret

            // RC4 key scheduling
            int pwd_length = pwd.Length;
            int data_length = data.Length;
            int[] key = new int[256];
            int[] box = new int[256];
            byte[] cipher = new byte[data.Length];


            for (int i = 0; i < 256; i++)
            {
                // The key repeats to fill 256 slots; with a 3-character key, slot 3 takes the
                // first character again.
                key[i] = ord(pwd[(i % pwd_length)]);
                box[i] = i;
            }
            int j = 0;

            for (int i = 0; i < 256; i++)
            {
                // Key scheduling swaps each slot with a partner chosen by the running sum of state
                // and key, modulo 256.
                j = (j + box[i] + key[i]) % 256;
                int tmp = box[i];
                box[i] = box[j];
                box[j] = tmp;
            }

            // Stream cipher, just XORs the output of the RC4 with plaintext
            int keystream = 0, ii = 0, jj = 0;
            for (int s = 0; s < data_length; s++)
            {
                // Each data character uses up one keystream byte, so the output is as long as the
                // input.
                ii = (ii + 1) % 256;
                jj = (jj + box[ii]) % 256;


                int tmp = box[ii];
                box[ii] = box[jj];
                box[jj] = tmp;


                keystream = box[(box[ii] + box[jj]) % 256];
                // Data characters become bytes through code page 1252, so the input must be
                // byte-per-character text such as Base64 or pack output.
                cipher[s] = (byte)(ord(data[s]) ^ keystream);


            }
            // The cipher bytes come back as a 1252 string; callers pass it to bin2hex to get text
            // fit for storage or transport.
            return Encoding.GetEncoding(1252).GetString(cipher);   // ouputs as chars
        }

        public static string Decrypt(string pwd, string data, bool ispwdHex)
        {
            // RC4 is symmetric: running Encrypt with the same key over the cipher text restores
            // the plain text.
            return Encrypt(pwd, data, ispwdHex);
        }

        // The key given as plain text (not hex).
        public static string Encrypt(string pwd, string data)
        {
            return Encrypt(pwd, data, false);
        }

        public static string Decrypt(string pwd, string data)
        {
            return Decrypt(pwd, data, false);
        }
    }
}
