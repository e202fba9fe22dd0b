/*
 * Declares an internal class that has no fields or methods.
 */
namespace telsaVan.Business
{
    class ClM_UserLicences
    {
    }
}
