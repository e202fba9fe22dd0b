using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.Privilege.Business;
using elmeTia.Utilities.Privilege.Entity;

namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Brings the stored privileges of a program in line with those declared in Init: new ones are
    /// added, changed ones saved, missing ones deleted; each declared privilege gets its stored Id.
    /// </summary>
    internal class Cl_PrivilegeSync
    {
        private readonly int vrcProgramId;

        public Cl_PrivilegeSync(int vrpProgramId)
        {
            vrcProgramId = vrpProgramId;
        }

        public void SyncPrivileges(List<Cl_PrivilegeContainer> vrpPrivileges)
        {
            var vrlManager = new ClM_Privilege();
            List<ClE_Privilege> vrlStored = vrlManager.PrivilegeLoad(vrcProgramId).ToList();

            foreach (Cl_PrivilegeContainer vrlPrivilege in vrpPrivileges)
            {
                ClE_Privilege vrlRow = vrlStored.FirstOrDefault(p => p.Symbol == vrlPrivilege.Symbol);
                if (vrlRow == null)
                    vrlRow = new ClE_Privilege() { ProgramId = vrcProgramId, Symbol = vrlPrivilege.Symbol };
                else
                    vrlStored.Remove(vrlRow);

                if (vrlRow.Id == 0 || vrlRow.Name != vrlPrivilege.Name || vrlRow.Description != vrlPrivilege.Description ||
                    vrlRow.GroupName != vrlPrivilege.Group.Name || vrlRow.GroupDescription != vrlPrivilege.Group.Description)
                {
                    vrlRow.Name = vrlPrivilege.Name;
                    vrlRow.Description = vrlPrivilege.Description;
                    vrlRow.GroupName = vrlPrivilege.Group.Name;
                    vrlRow.GroupDescription = vrlPrivilege.Group.Description;
                    vrlManager.Save(vrlRow);
                }

                vrlPrivilege.Id = vrlRow.Id;
            }

            // What is left is stored but no longer declared.
            foreach (ClE_Privilege vrlRemoved in vrlStored)
                vrlManager.Delete(vrlRemoved);
        }
    }
}
