/*
 * Represents a user's module licences as three short counts (Preselling, Vanselling, CRM) plus a
 * list of licence elements, and converts the counts to and from a hex string. The LicenceString
 * getter JSON-encodes UserId and the counts, Base64-encodes the UTF-8 text, then runs RC4.Encrypt
 * and bin2hex. The setter calls pack, Decrypt, Base64 decoding and JSON decoding in that order,
 * and copies the counts back only when the stored user id fits. Set UserId before assigning
 * LicenceString, because the setter compares against it. The + and - operators combine the
 * absolute counts of two licences.
 */
using System;
using System.Collections.Generic;
using System.Text;
using eltaVio.Utilities;
using JSON;
using System.Collections;

namespace telsaVan.Entity
{
    /// <summary>
    /// Klasa reprezentująca licencje
    /// </summary>
    public class ClE_Licence
    {

        public ClE_Licence()
        {
            // Starts with an empty element list, so callers can add to LicenceElements without a
            // null check. The operators below also produce this empty list, not the operands'
            // elements.
            LicenceElements = new List<ClE_LicenceElement>();
        }

        /// <summary>
        /// Wszyztkie elementu licencji
        /// </summary>
        public List<ClE_LicenceElement> LicenceElements { get; set; }        
        /// <summary>
        /// Id użytkownika, dla którego są ustawione licencje
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// Moduł preselling
        /// </summary>
        public short Preselling { get; set; }
        /// <summary>
        /// Moduł vanselling
        /// </summary>
        public short Vanselling { get; set; }
        /// <summary>
        /// Moduł CRM
        /// </summary>
        public short CRM { get; set; }

        /// <summary>
        /// Łączenie dwóch licencji
        /// </summary>
        public static ClE_Licence operator +(ClE_Licence vrlLHS, ClE_Licence vrlRHS)
        {
            // Adds absolute values per module, so signs are ignored: Preselling -2 plus 3 gives 5.
            // The sum is cast back to short, which wraps past 32767 in an unchecked context.
            // UserId is left at 0 in the result.
            return new ClE_Licence()
            {
                Preselling = (short)(Math.Abs(vrlLHS.Preselling) + Math.Abs(vrlRHS.Preselling)),
                Vanselling = (short)(Math.Abs(vrlLHS.Vanselling) + Math.Abs(vrlRHS.Vanselling)),
                CRM = (short)(Math.Abs(vrlLHS.CRM) + Math.Abs(vrlRHS.CRM)),
            };
        }

        /// <summary>
        /// Odejmowanie licencji
        /// </summary>
        public static ClE_Licence operator -(ClE_Licence vrlLHS, ClE_Licence vrlRHS)
        {
            // Subtracts absolute values per module, and the result can go negative: Vanselling 2
            // minus 5 gives -3, while -4 minus 1 gives 3. As with +, UserId and the elements are
            // not carried over.
            return new ClE_Licence()
            {
                Preselling = (short)(Math.Abs(vrlLHS.Preselling) - Math.Abs(vrlRHS.Preselling)),
                Vanselling = (short)(Math.Abs(vrlLHS.Vanselling) - Math.Abs(vrlRHS.Vanselling)),
                CRM = (short)(Math.Abs(vrlLHS.CRM) - Math.Abs(vrlRHS.CRM)),
            };
        }


        /// <summary>
        /// Pole zwracające licencje jako string, który jest zapisywany do programu
        /// Zwraca lub ustawia licencje z string'a, który jest w programie
        /// </summary>
        public string LicenceString
        {
            get
            {
                try
                {
                    // Stores the user id and the three module counts under the same keys the
                    // setter reads back. The us_id entry lets the setter reject a string made for
                    // another user.
                    var vrpData = new Hashtable() { { "us_id", UserId }, { "preselling", Preselling }, 
                        { "vanselling", Vanselling }, { "crm", CRM }, };
                    var vrpValue = JSON.JSON.JsonEncode(vrpData);
                    vrpValue = Convert.ToBase64String(new UTF8Encoding().GetBytes(vrpValue));
                    vrpValue = RC4.Encrypt("RC4_KEY_PLACEHOLDER", vrpValue);
                    vrpValue = RC4.bin2hex(vrpValue);
                    return vrpValue;
                }
                catch
                {
                    throw;
                }
            }
            set
            {
                try
                {
                    // Decoding calls the getter's steps in the opposite order: hex through pack
                    // with "H*", then Decrypt, then Base64 to UTF-8 text, then JSON. If the JSON
                    // result is non-null but not a Hashtable, the cast throws
                    // InvalidCastException.
                    var vrpData = RC4.pack("H*", value);
                    vrpData = RC4.Decrypt(String.Empty, vrpData);
                    vrpData = Encoding.UTF8.GetString(Convert.FromBase64String(vrpData));
                    Hashtable vrpResult = (Hashtable)JSON.JSON.JsonDecode(vrpData);
                    if (vrpResult != null)
                    {
                        // Accepted when us_id equals this UserId or is -1, which matches any user.
                        // A missing us_id reads as null, and Convert.ToInt32 turns it into 0, so
                        // it only passes while UserId is 0. Example: UserId 7 accepts us_id 7 or
                        // -1 and throws for us_id 3.
                        if (Convert.ToInt32(vrpResult["us_id"]) == UserId
                            || Convert.ToInt32(vrpResult["us_id"]) == -1)
                        {
                            // Convert.ToInt16 throws OverflowException for values outside the
                            // short range. An overflow on a later key leaves the earlier modules
                            // already updated.
                            Preselling = Convert.ToInt16(vrpResult["preselling"]);
                            Vanselling = Convert.ToInt16(vrpResult["vanselling"]);
                            CRM = Convert.ToInt16(vrpResult["crm"]);
                        }
                        else
                        {
                            // Both branches give the same message for UserId 0. When an exception
                            // is thrown, the counts keep their previous values.
                            if (UserId != 0)
                            {
                                throw new Exception(String.Format("Niepoprawne licencje dla użytkownika o identyfikatorze {0}{1}Proszę spróbować ponownie",
                                    UserId, Environment.NewLine));
                            }
                            else
                            {
                                throw new Exception(String.Format("Niepoprawne licencje dla użytkownika o identyfikatorze 0{0}Proszę spróbować ponownie.",
                                    Environment.NewLine));
                            }//if
                        }
                    }
                    else
                    {
                        // A null decode result clears all three modules instead of keeping the old
                        // counts.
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
