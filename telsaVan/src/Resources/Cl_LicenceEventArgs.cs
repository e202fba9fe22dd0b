/*
 * Event data that carries one licence element to handlers. The element is fixed at construction,
 * while WasChecked stays writable so a handler can set a flag for the raiser to read.
 */
using System;
using System.Security.Permissions;
using telsaVan.Entity;

namespace telsaVan.Resources
{
#region EventArgs

    public class Cl_LicenceEventArgs : EventArgs
    {
        #region Properties

        public ClE_LicenceElement LicElement { get; private set; }
        public bool WasChecked { get; set; }
        #endregion

        #region Constructors

        public Cl_LicenceEventArgs(ClE_LicenceElement vrpElement)
        {
            LicElement = vrpElement;
        }

        #endregion
    }

    #endregion
}
