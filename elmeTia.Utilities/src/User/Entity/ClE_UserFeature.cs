/*
 * Data row assigning a feature to a user, with an Active flag and audit fields. The Feature object
 * and FeatureId are set independently. The update fields are nullable, unlike the insert ones.
 */
using System;

namespace elmeTia.Utilities.User.Entity
{
    /// <summary>
    /// A feature assigned to a user, row of tb_usr_UserFeature.
    /// </summary>
    public class ClE_UserFeature
    {
        public int Id { get; set; }

        public int FeatureId { get; set; }

        public int UserId { get; set; }

        public bool Active { get; set; }

        public ClE_Feature Feature { get; set; }

        public int UserIdInsert { get; set; }

        public string UserNameInsert { get; set; }

        public DateTime DateInsert { get; set; }

        public int? UserIdUpdate { get; set; }

        public string UserNameUpdate { get; set; }

        public DateTime? DateUpdate { get; set; }
    }
}
