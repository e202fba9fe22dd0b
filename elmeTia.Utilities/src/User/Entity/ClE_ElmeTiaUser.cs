using elmeTia.Utilities.User.Interface;

namespace elmeTia.Utilities.User.Entity
{
    /// <summary>
    /// A program user, row of tb_usr_User (filled from the ERP's users by the user synchronisation).
    /// </summary>
    public class ClE_ElmeTiaUser : I_User
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName
        {
            get { return string.Format("{0} {1}", FirstName, LastName).Trim(); }
        }
    }
}
