/*
 * Holds per-user counts for three modules and converts them to and from an encoded licence string.
 * Addition and subtraction combine two licences field by field on absolute values. The
 * LicenceString getter packs UserId and the three counts into a JSON hashtable, Base64-encodes it,
 * encrypts it with RC4 and hex-encodes the result. The setter reverses those steps and accepts the
 * data only when its us_id matches UserId or is -1, so set UserId before assigning LicenceString.
 */
using System;
using System.Text;
using JSON;
using System.Collections;
using System.Drawing.Imaging;
using eltaVio.Utilities;

namespace eltaVio.Entityyy
{
    public class ClE_Licence
    {
        public int UserId { get; set; }
        public short Preselling { get; set; }
        public short Vanselling { get; set; }
        public short CRM { get; set; }

        /// <summary>
        /// Adds absolute values, so a negative count counts by its size: Preselling -2 plus 3 gives
        /// 5. Each sum is cast to short, which wraps past 32767 in the default unchecked context.
        /// UserId is not copied and is 0 in the result.
        /// </summary>
        public static ClE_Licence operator + (ClE_Licence vrlLHS, ClE_Licence vrlRHS)
        {
            return new ClE_Licence { Preselling = (short)(Math.Abs(vrlLHS.Preselling) + Math.Abs(vrlRHS.Preselling)),
                                     Vanselling = (short)(Math.Abs(vrlLHS.Vanselling) + Math.Abs(vrlRHS.Vanselling)),
                                     CRM = (short)(Math.Abs(vrlLHS.CRM) + Math.Abs(vrlRHS.CRM))};

        }

        /// <summary>
        /// Subtracts absolute values, so the result can be negative: Preselling 2 minus 5 gives -3,
        /// which a later + would treat as 3. UserId is 0 in the result here too.
        /// </summary>
        public static ClE_Licence operator -(ClE_Licence vrlLHS, ClE_Licence vrlRHS)
        {
            return new ClE_Licence
            {
                Preselling = (short)(Math.Abs(vrlLHS.Preselling) - Math.Abs(vrlRHS.Preselling)),
                Vanselling = (short)(Math.Abs(vrlLHS.Vanselling) - Math.Abs(vrlRHS.Vanselling)),
                CRM = (short)(Math.Abs(vrlLHS.CRM) - Math.Abs(vrlRHS.CRM))
            };
        }


        public string LicenceString 
        {
            get
            {

                try
                {
                    // The setter reads back the keys us_id, preselling, vanselling and crm.
                    // Renaming any of them breaks the round trip.
                    string vrpString = JSON.JSON.JsonEncode((new Hashtable { { "us_id", UserId }, { "preselling", Preselling }, { "vanselling", Vanselling }, { "crm", CRM } }));


                    // The setter expects this Base64 layer after decrypting and decodes it back
                    // through UTF-8.
                    vrpString = Convert.ToBase64String((new System.Text.UTF8Encoding()).GetBytes(vrpString));
                    vrpString = RC4.Encrypt("LICENCE_KEY_PLACEHOLDER", vrpString,false);
                    // bin2hex makes the cipher output printable, and the setter reverses it with
                    // pack("H*").
                    vrpString = RC4.bin2hex(vrpString);

                    return vrpString;
                }
                catch (Exception ex)
                {
                    throw;
                }

            }
            set
            {

                              
                // string-> hex -> pack
                //	sprintf  pack.ta wargosc jest używana do konwertowania hexadecymalnego stringa na binary. Parametr 'H'  oznacza tylko to że konwertujemy z Hex  '*' wszyskie znaki
                try
                {


                    string vrpString = RC4.pack("H*", value);
                    // Base64 decoding follows the decryption, so input that does not decrypt to
                    // valid Base64 throws FormatException. The catch rethrows it unchanged.
                    vrpString = RC4.Decrypt( "", vrpString, false);
                    vrpString = Encoding.UTF8.GetString(Convert.FromBase64String(vrpString));
                    // If the decoded JSON is something other than a Hashtable, this cast throws
                    // InvalidCastException.
                    Hashtable vrpHash = (Hashtable)JSON.JSON.JsonDecode(vrpString);

                    
                    // A null result zeroes all three counts instead of throwing, so text that
                    // decodes to no data leaves the licence empty.
                    if(vrpHash != null)
                    {

                        // A us_id of -1 is accepted for any user; otherwise it must equal UserId.
                        // Example: with UserId 7, us_id 7 or -1 is accepted and 8 is rejected.
                        if (Convert.ToInt32(vrpHash["us_id"]) == UserId || Convert.ToInt32(vrpHash["us_id"]) == -1)
                        {
                            Preselling = Convert.ToInt16( vrpHash["preselling"]);
                            Vanselling = Convert.ToInt16(vrpHash["vanselling"]);
                            CRM = Convert.ToInt16(vrpHash["crm"]);
                        }
                        else
                        {
                            // On a mismatch the three counts keep their previous values and an
                            // exception naming the UserId is thrown.
                            if (UserId != 0)
                            {
                                throw new Exception(String.Format( "Niepoprawne licencje dla użytkownika o identyfikatorze {0}{1}Proszę skorzystać z programu serwisowego.",UserId,Environment.NewLine));
                            }
                            else
                            {
                                throw new Exception(String.Format("Niepoprawne licencje dla użytkownika o identyfikatorze 0{0}Proszę skorzystać z programu serwisowego.", Environment.NewLine));
                            }
                        }
                        
                    }
                    else
                    {
                        Preselling = 0;
                        Vanselling = 0;
                        CRM = 0;
                    }

                    
                }
                catch 
                {
                    throw;
                }
     
             }   
        }


    }    

}
