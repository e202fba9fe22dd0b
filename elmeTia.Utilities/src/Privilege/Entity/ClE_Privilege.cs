using elmeTia.Utilities.DataAccess.Interface;

namespace elmeTia.Utilities.Privilege.Entity
{
    /// <summary>
    /// A privilege of a program as stored in tb_usr_Privilege, with the group it belongs to.
    /// </summary>
    public class ClE_Privilege : I_Identifiable<int>
    {
        public int Id { get; set; }
        public int ProgramId { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
    }
}
