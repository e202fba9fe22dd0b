namespace elmeTia.Utilities.Privilege.Utilities
{
    /// <summary>
    /// Group of privileges. Only this assembly can create one, so subclasses get groups through
    /// CreateGroup.
    /// </summary>
    public class Cl_PrivilegeGroupContainer
    {

        /// <summary>
        /// Inicjuje wewnętrznie grupę uprawnień.
        /// </summary>
        /// <param name="vrpName">Nazwa grupy.</param>
        /// <param name="vrpDescription">Opis grupy.</param>
        internal Cl_PrivilegeGroupContainer(string vrpName, string vrpDescription)
        {
            // Trim throws on null, so both name and description must be non-null; CreateGroup
            // defaults the description to an empty string.
            Name = vrpName.Trim();
            Description = vrpDescription.Trim();
        }

        /// <summary>
        /// Nazwa grupy.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Opis grupy.
        /// </summary>
        public string Description { get; set; }
    }
}
