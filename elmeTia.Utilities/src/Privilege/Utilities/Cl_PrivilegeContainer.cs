using elmeTia.Utilities.DataAccess.Interface;

namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Privilege as declared by a program, identified by Symbol; Id comes from the database.
    /// </summary>
    public class Cl_PrivilegeContainer : I_Identifiable<int>
    {

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="vrpId">Identyfikator uprawnienia (pochodzi z bazy danych).</param>
        /// <param name="vrpGroup">Grupa uprawnień do której należy uprawnienie.</param>
        /// <param name="vrpSymbol">Symbol uprawnienia.</param>
        /// <param name="vrpName">Nazwa uprawnienia.</param>
        /// <param name="vrpDescription">Opis uprawnienia.</param>
        public Cl_PrivilegeContainer(int vrpId, Cl_PrivilegeGroupContainer vrpGroup, string vrpSymbol, string vrpName, string vrpDescription)
        {
            // Assigns the values as given, with no trimming or validation.
            Id = vrpId;
            Symbol = vrpSymbol;
            Name = vrpName;
            Group = vrpGroup;
            Description = vrpDescription;
        }

        /// <summary>
        /// Identyfikator uprawnienia w systemie.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Symbol uprawnienia.
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// Nazwa uprawnienia.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Grupa uprawnień.
        /// </summary>
        public Cl_PrivilegeGroupContainer Group { get; set; }
        /// <summary>
        /// Opis uprawnienia.
        /// </summary>
        public string Description { get; set; }
    }
}
