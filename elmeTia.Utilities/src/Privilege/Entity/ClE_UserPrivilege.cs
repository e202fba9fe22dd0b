namespace elmeTia.Utilities.Privilege.Entity
{
    /// <summary>
    /// A privilege granted directly to a user (tb_usr_UserPrivilege); only active rows count.
    /// </summary>
    public class ClE_UserPrivilege
    {
        public int Id { get; set; }
        public int ProgramId { get; set; }
        public int UserId { get; set; }
        public int PrivilegeId { get; set; }
        public bool Active { get; set; }
    }
}
