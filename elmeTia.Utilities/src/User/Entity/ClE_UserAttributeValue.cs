/*
 * Data row linking a user to one value of an attribute, with an Active flag and audit fields.
 * UserAttribute, AttributeValue and User are separate properties, so setting one does not change
 * the matching Id.
 */
using System;

namespace elmeTia.Utilities.User.Entity
{
    /// <summary>
    /// An attribute value given to a user, row of tb_usr_UserAttributeValue.
    /// </summary>
    public class ClE_UserAttributeValue
    {
        public int Id { get; set; }

        public int AttributeId { get; set; }

        public int AttributeValueId { get; set; }

        public int UserId { get; set; }

        public bool Active { get; set; }

        public ClE_Attribute UserAttribute { get; set; }

        public ClE_AttributeValue AttributeValue { get; set; }

        public ClE_ElmeTiaUser User { get; set; }

        public int UserIdInsert { get; set; }

        public string UserNameInsert { get; set; }

        public DateTime DateInsert { get; set; }

        /// <summary>
        /// The update fields are nullable, unlike the insert fields, so a row can carry no update
        /// data.
        /// </summary>
        public int? UserIdUpdate { get; set; }

        public string UserNameUpdate { get; set; }

        public DateTime? DateUpdate { get; set; }
    }
}
