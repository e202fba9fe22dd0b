using elmeTia.Utilities.Privilege.Business;
using elmeTia.Utilities.Privilege.Entity;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Answers privilege checks from active rows cached per program; Reload must run before any
    /// check.
    /// </summary>
    internal class Cl_PrivilegeChecker
    {
        #region Zmienne wewnętrzne.

        private IEnumerable<ClE_UserPrivilege> vrcLoadedUserPrivileges;
        private IEnumerable<ClE_RolePrivilege> vrcLoadedRolePrivileges;
        private IEnumerable<ClE_UserRole> vrcLoadedUserRoles;
        private readonly int vrcProgramId;

        #endregion

        #region Konstruktory.

        public Cl_PrivilegeChecker(int vrpProgramId)
        {
            vrcProgramId = vrpProgramId;
        }

        #endregion

        #region Metody prywatne.

        public void Reload()
        {
            var upm = new ClM_UserPrivilege();
            var rpm = new ClM_RolePrivilege();
            var urm = new ClM_UserRole();

            // Where is deferred, so the filter re-runs on the loaded results at each check.
            vrcLoadedUserPrivileges = upm.UserPrivilegeLoad(vrcProgramId).Where(p => p.Active);
            vrcLoadedRolePrivileges = rpm.RolePrivilegeLoad(vrcProgramId).Where(r => r.Active);
            vrcLoadedUserRoles = urm.UserRoleLoad(vrcProgramId).Where(ur => ur.Active);
        }

        /// <summary>
        /// Sprawdza czy operator posiada pozwolenie bezpośrednie na dane uprawnienie.
        /// </summary>
        /// <param name="vrpPrivilege">Informacja na temat uprawnienia.</param>
        /// <param name="vrpUserId">Identyfikator użytkownika.</param>
        /// <returns>TRUE - jeżeli posiada.</returns>
        private bool CheckPrivilege(Cl_PrivilegeContainer vrpPrivilege, int vrpUserId)
        {
            // Direct grant: an active row for this user and privilege Id.
            var up = from p in vrcLoadedUserPrivileges
                     where p.UserId == vrpUserId && p.PrivilegeId == vrpPrivilege.Id
                     select p;

            // A privilege still holding Id 0 matches only rows with PrivilegeId 0.
            return up.Any();
        }

        /// <summary>
        /// Sprawdza czy operator posiada pozwolenie przez przydzielone role na dane uprawnienie.
        /// </summary>
        /// <param name="vrpPrivilege">Informacja na temat uprawnienia.</param>
        /// <param name="vrpUserId">Identyfikator użytkownika.</param>
        /// <returns>TRUE - jeżeli posiada.</returns>
        private bool CheckRole(Cl_PrivilegeContainer vrpPrivilege, int vrpUserId)
        {
            // Pobierz role, których uprawnienie dotyczy.
            IEnumerable<ClE_RolePrivilege> lclRoles = from rp in vrcLoadedRolePrivileges
                                                      where rp.PrivilegeId == vrpPrivilege.Id
                                                      select rp;

            // Goes through every role that grants the privilege and looks for this user among that
            // role's members.
            foreach (ClE_RolePrivilege vrlLoadedRolePrivilege in lclRoles)
            {
                IEnumerable<ClE_UserRole> lclUserRoles = from ur in vrcLoadedUserRoles
                                                         where ur.RoleId == vrlLoadedRolePrivilege.RoleId
                                                         select ur;

                foreach (ClE_UserRole i in lclUserRoles)
                {
                    // Jeżeli nasz operator ma róle takie same jak rola uprawnienia, to zwraca TRUE.
                    if (i.UserId == vrpUserId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Metody publiczne.

        /// <summary>
        /// Sprawdza, czy dany operator ma dostęp (zarówno bezpośredni jak i przez roli) do uprawnienia. 
        /// </summary>
        /// <param name="vrpPrivilege">Obiekt z informacją o uprawnieniu.</param>
        /// <param name="vrpUserId">Identyfikator użytkownika.</param>
        /// <returns>TRUE - jeżeli operator ma dostęp do uprawnienia.</returns>
        public bool HasPrivilege(Cl_PrivilegeContainer vrpPrivilege, int vrpUserId)
        {
            // Direct grants are checked first; the role lookup runs only when no direct grant is
            // found.
            return CheckPrivilege(vrpPrivilege, vrpUserId) || CheckRole(vrpPrivilege, vrpUserId);
        }

        /// <summary>
        /// Sprawdza czy załadowano jakiekolwiek aktywne przydziały ról.
        /// </summary>
        /// <returns>TRUE - jeżeli istnieją przydziały ról.</returns>
        public bool HasRoles()
        {
            // Throws if called before Reload, since the collection is still null.
            return vrcLoadedUserRoles.Any();
        }

        /// <summary>
        /// Sprawdza czy dane uprawnienia zostały załadowane.
        /// </summary>
        public bool IsLoaded
        {
            // Reports only whether the user-privilege set has been loaded.
            get { return vrcLoadedUserPrivileges != null; }
        }

        #endregion
    }
}
