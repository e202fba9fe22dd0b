namespace elmeTia.Utilities.Privilege.Entity
{
    /// <summary>
    /// A privilege granted to a role (tb_usr_RolePrivilege); only active rows count.
    /// </summary>
    public class ClE_RolePrivilege
    {
        public int Id { get; set; }
        public int ProgramId { get; set; }
        public int RoleId { get; set; }
        public int PrivilegeId { get; set; }
        public bool Active { get; set; }
    }
}
