namespace elmeTia.Utilities.Privilege.Entity
{
    /// <summary>
    /// A user's membership of a role (tb_usr_UserRole); only active rows count.
    /// </summary>
    public class ClE_UserRole
    {
        public int Id { get; set; }
        public int ProgramId { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public bool Active { get; set; }
    }
}
