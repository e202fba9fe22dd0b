/*
 * Plain data row holding a parameter value for a user and workstation, with audit fields. The
 * insert fields are non-nullable, while the update fields are nullable, so a row can carry no
 * update data.
 */
using System;

namespace elmeTia.Utilities.Parameter.Entity
{
    /// <summary>
    /// A parameter's value for one user and/or workstation, row of tb_par_ParameterValue.
    /// </summary>
    public class ClE_ParameterValue
    {
        public int Id { get; set; }

        public int ParameterId { get; set; }

        public string Value { get; set; }

        public int UserId { get; set; }

        public string Workstation { get; set; }

        public int UserIdInsert { get; set; }

        public string UserNameInsert { get; set; }

        public DateTime DateInsert { get; set; }

        public int? UserIdUpdate { get; set; }

        public string UserNameUpdate { get; set; }

        public DateTime? DateUpdate { get; set; }
    }
}
