/*
 * Reports whether a Subiekt session's licences include a product whose name contains a given
 * lower-case word; for any other system type every check returns true.
 */
using E_InsertSystem = elmeTia.Utilities.MultiSystem.Utilities.E_SystemType;

namespace elmeTia.Utilities.Sphere.Utilities
{
    public class Cl_SubiektPlusChecker : I_PlusChecker
    {
        private readonly Cl_Sphere vrcSphere;

        public Cl_SubiektPlusChecker(Cl_Sphere vrpSphere)
        {
            vrcSphere = vrpSphere;
        }

        public bool HasBluePlus()
        {
            return HasPlus("niebieski");
        }

        public bool HasGreenPlus()
        {
            return HasPlus("zielony");
        }

        public bool HasRedPlus()
        {
            return HasPlus("czerwony");
        }

        /// <summary>
        /// Licences are indexed from 1 to LiczbaLicencji inclusive. Each product name is
        /// lower-cased before the substring test, and the first hit returns true. The Subiekt must
        /// be connected, since vrcSphere.Subiekt is dereferenced without a null check.
        /// </summary>
        private bool HasPlus(string vrpPlusName)
        {
            if (vrcSphere.SystemType == E_InsertSystem.Subiekt)
            {
                var vrlSubiekt = vrcSphere.Subiekt;

                for (var vrlStart = 1; vrlStart <= vrlSubiekt.DanePodmiotu.LiczbaLicencji; vrlStart++)
                {
                    if (vrlSubiekt.DanePodmiotu[vrlStart].Produkt.ToLower().Contains(vrpPlusName))
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }
    }
}
