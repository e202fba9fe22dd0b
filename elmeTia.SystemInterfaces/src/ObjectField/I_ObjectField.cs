/*
 * Gets or sets a field of an underlying object by its name.
 */
namespace elmeTia.SystemInterfaces.ObjectField
{
    public interface I_ObjectField
    {
        object this[string vrpName] { get; set; }
    }
}
