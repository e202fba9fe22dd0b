using System;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.Privilege.Interface;
using elmeTia.Utilities.Utilities;

namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Base for a program's privilege list: subclasses declare privileges in Init, and checks are
    /// made against that list.
    /// </summary>
    public abstract class Cl_PrivilegeBase : I_PrivilegeManager
    {

        /// <summary>
        /// Program id shared with the sync and checker, which load data for this program only.
        /// </summary>
        private readonly int vrcProgramId;
        /// <summary>
        /// Stays null until the first reload; the checking methods use null to trigger a lazy load.
        /// </summary>
        private List<Cl_PrivilegeContainer> vrcInitedPrivileges;
        private readonly Cl_PrivilegeSync vrcSync;
        private readonly Cl_PrivilegeChecker vrcPrivilegeChecker;

        /// <summary>
        /// Pozwala zainicjować uprawnienia. Metoda ta jest wywoływana przy każdym przeładowaniu uprawnień.
        /// </summary>
        protected abstract void Init();
        /// <summary>
        /// Tworzy nową wersję uprawnień na podstawie informacji z bazy danych. Wszystkie znalezione rozbieżności (dodane lub usunięte uprawnienia / grupy) zsynchronizuje.
        /// </summary>
        /// <param name="vrpLicense">Licencja na podstawie której uzyskiwany jest identyfikator programu.</param>
        public Cl_PrivilegeBase(I_LicenseDetails vrpLicense)
            :this(vrpLicense.ProgramId)
        {
        }
        /// <summary>
        /// Tworzy nową wersję uprawnień na podstawie informacji z bazy danych. Wszystkie znalezione rozbieżności (dodane lub usunięte uprawnienia / grupy) zsynchronizuje.
        /// </summary>
        /// <param name="vrpProgramId">Identyfikator programu.</param>
        public Cl_PrivilegeBase(int vrpProgramId)
        {
            this.vrcProgramId = vrpProgramId;
            vrcSync = new Cl_PrivilegeSync(vrpProgramId);
            vrcPrivilegeChecker = new Cl_PrivilegeChecker(vrpProgramId);
        }

        /// <summary>
        /// Dodaje nowe uprawnienie do listy dostępnych uprawnień.
        /// </summary>
        /// <param name="vrpGroup">Grupa uprawnień do której ma wędrować nowe uprawnienie.</param>
        /// <param name="vrpPrivilegeSymbol">Symbol uprawnienia.</param>
        /// <param name="vrpPrivilegeDisplayName">Przyjazna nazwa uprawnienia.</param>
        /// <param name="vrpDescription">Opis uprawnienia.</param>
        protected void InitPrivilege(Cl_PrivilegeGroupContainer vrpGroup, string vrpPrivilegeSymbol, string vrpPrivilegeDisplayName, string vrpDescription)
        {
            // Trimming happens before the duplicate check, so "A " and "A" count as the same
            // symbol.
            vrpPrivilegeSymbol = vrpPrivilegeSymbol.Trim();
            vrpPrivilegeDisplayName = vrpPrivilegeDisplayName.Trim();
            vrpDescription = vrpDescription.Trim();

            // Symbols must be unique across all groups, because lookups go by symbol alone.
            if (vrcInitedPrivileges.Any(p => p.Symbol == vrpPrivilegeSymbol))
            {
                throw new ArgumentException(string.Format("Uprawnienie o symbolu {0} jest dodane więcej niż jeden raz.", vrpPrivilegeSymbol));
            }
            // Groups are compared by reference, so two separately created groups with the same
            // name are rejected, while reusing one group instance is allowed.
            if (vrcInitedPrivileges.Any(p => p.Group != vrpGroup && p.Group.Name == vrpGroup.Name))
            {
                throw new ArgumentException(string.Format("Istnieją dwie grupy uprawnień o tej samej nazwie ({0}).", vrpGroup.Name));
            }

            // Id 0 marks a privilege not yet matched to the database; matching is left to the sync
            // step.
            vrcInitedPrivileges.Add(new Cl_PrivilegeContainer(0, vrpGroup, vrpPrivilegeSymbol, vrpPrivilegeDisplayName, vrpDescription));
        }
        /// <summary>
        /// Tworzy grupę uprawnień.
        /// </summary>
        /// <param name="vrpGroupName">Nazwa grupy.</param>
        /// <param name="vrpDescription">Opis.</param>
        /// <returns>Utworzona grupa.</returns>
        protected Cl_PrivilegeGroupContainer CreateGroup(string vrpGroupName, string vrpDescription = "")
        {
            return new Cl_PrivilegeGroupContainer(vrpGroupName, vrpDescription);
        }

        /// <summary>
        /// Tworzy domyślną grupę uprawnień.
        /// </summary>
        /// <returns>Utworzona grupa.</returns>
        protected Cl_PrivilegeGroupContainer CreateDefaultGroup()
        {
            // Default group named "Brak"; each CreateDefaultGroup call makes a new instance, so
            // calling it twice and using both fails the group-name check.
            return CreateGroup("Brak");
        }

        /// <summary>
        /// Odświeża zawartość uprawnień.
        /// </summary>
        public void ReloadPrivileges()
        {
            // A new list is made before Init so a reload does not trip the duplicate checks in
            // InitPrivilege.
            vrcInitedPrivileges = new List<Cl_PrivilegeContainer>();

            Init();

            // Synchronizuj informacje o uprawnieniach.
            vrcSync.SyncPrivileges(vrcInitedPrivileges);
            // Wyczyść cache.
            vrcPrivilegeChecker.Reload();
        }

        /// <summary>
        /// Sprawdza, czy bierzący operator posiada dostęp do danego uprawnienia.
        /// </summary>
        /// <param name="vrpPrivilegeSymbol">Symbol uprawnienia.</param>
        /// <returns>TRUE - jeżeli operator posiada dostęp do uprawnienia.</returns>
        /// <exception cref="ArgumentException">Podano symbol uprawnienia, który nie został dodany do klasy (zainicjowany). Rejestracji uprawnienia dokonuje się w metodzie <see cref="Init"/>.</exception>
        public virtual bool HasPrivilege(string vrpPrivilegeSymbol)
        {
            // Checks the user currently set in Cl_ProgramProperties.
            return HasPrivilege(vrpPrivilegeSymbol, Cl_ProgramProperties.User.Id);
        }

        /// <summary>
        /// Sprawdza, czy wskazany użytkownik posiada dostęp do danego uprawnienia.
        /// </summary>
        /// <param name="vrpPrivilegeSymbol">Symbol uprawnienia.</param>
        /// <param name="vrpUserId">Identyfikator użytkownika, którego uprawnienie sprawdzamy.</param>
        /// <returns>TRUE - jeżeli operator posiada dostęp do uprawnienia.</returns>
        /// <exception cref="ArgumentException">Podano symbol uprawnienia, który nie został dodany do klasy (zainicjowany). Rejestracji uprawnienia dokonuje się w metodzie <see cref="Init"/>.</exception>
        public virtual bool HasPrivilege(string vrpPrivilegeSymbol, int vrpUserId)
        {
            // A lazy first load, so the first check may hit the database.
            if (vrcInitedPrivileges == null)
            {
                ReloadPrivileges();
            }

            // SingleOrDefault would throw on duplicate symbols, but InitPrivilege already rejects
            // them.
            var privilege = vrcInitedPrivileges.SingleOrDefault(p => p.Symbol == vrpPrivilegeSymbol);

            if (privilege == null)
            {
                throw new ArgumentException(string.Format("Uprawnienie o symbolu {0} nie zostało zainicjowane. Wywołaj metodę InitPrivilege dla tego uprawnienia.", vrpPrivilegeSymbol));
            }

            return vrcPrivilegeChecker.HasPrivilege(privilege, vrpUserId);
        }

        /// <summary>
        /// Sprawdza, czy bierzący operator posiada dostęp do danego uprawnienia. Jeżeli nie ma dostępu, rzuca wyjątek <see cref="Cl_PrivilegeException"/>.
        /// </summary>
        /// <param name="vrpPrivilegeSymbol">Symbol uprawnienia.</param>
        /// <exception cref="ArgumentException">Podano symbol uprawnienia, który nie został dodany do klasy (zainicjowany). Rejestracji uprawnienia dokonuje się w metodzie <see cref="Init"/>.</exception>
        /// <exception cref="Cl_PrivilegeException">Operator nie posiada dostępu do tego uprawnienia.</exception>
        public virtual void CheckPrivilege(string vrpPrivilegeSymbol)
        {
            if (!HasPrivilege(vrpPrivilegeSymbol))
            {
                // Single is safe here because HasPrivilege has just confirmed the symbol exists.
                var privilege = vrcInitedPrivileges.Single(p => p.Symbol == vrpPrivilegeSymbol);
                throw new Cl_PrivilegeException(Cl_ProgramProperties.User.Id, Cl_ProgramProperties.User.FullName,
                    privilege.Symbol, privilege.Name);
            }
        }

        /// <summary>
        /// Pobiera informację czy klasa jest zaawansowana (czyli korzysta z uprawnień roli).
        /// </summary>
        /// <returns>TRUE - jeżeli klasa korzysta z uprawnień roli.</returns>
        public bool IsAdvanced()
        {
            // Same lazy load as HasPrivilege, so the checker's collections are set before use.
            if (vrcInitedPrivileges == null)
            {
                ReloadPrivileges();
            }

            return vrcPrivilegeChecker.HasRoles();
        }

        /// <summary>
        /// Pobiera listę uprawnień.
        /// </summary>
        /// <returns>Lista uprawnień.</returns>
        public IEnumerable<Cl_PrivilegeContainer> GetPrivileges()
        {
            // Returns null before the first reload and the live list after it, not a copy.
            return vrcInitedPrivileges;
        }
    }
}
