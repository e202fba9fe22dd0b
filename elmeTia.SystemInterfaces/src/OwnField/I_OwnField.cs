using elmeTia.SystemInterfaces.Collection;

namespace elmeTia.SystemInterfaces.OwnField
{
    /// <summary>
    /// Redeclares Id and Symbol, hiding the I_CollectionObject members with the same signatures.
    /// </summary>
    public interface I_OwnField : I_CollectionObject
    {
        /// <summary>
        /// Identyfikator
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Symbol
        /// </summary>
        string Symbol { get; }

        /// <summary>
        /// Pole wymagane
        /// </summary>
        bool IsRequired { get; }

        /// <summary>
        /// Wartość pola
        /// </summary>
        object Value { get; set; }
    }
}
