/*
 * Holds the two count procedure names, which match the literals Cl_Packages passes to GetCount.
 */
namespace Packages.Utilities
{
    public static class Cl_CountProceduresName
    {
        #region Constantes

        public const string cnsPackage = "zzs_mob_PackageCount";
        public const string cnsInventory = "zzs_mob_PackageInventoryCount";
        #endregion
    }
}
