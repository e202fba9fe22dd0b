/*
 * Map pushpin that also carries a list of documents, a user id and a device name, so code handling
 * the pin can read the data attached to it.
 */
using System.Collections.Generic;
using Microsoft.Maps.MapControl.WPF;
using telsaVan.Entity;

namespace telsaVan.Resources
{
    public class Cl_Pushpin : Pushpin
    {
        #region Fields

        private List<ClE_DictionaryObject> vrcDocuments;
        private int vrcUserId;
        private string vrcDeviceName;

        #endregion

        #region Properites

        public List<ClE_DictionaryObject> DatesDocuments
        {
            get { return vrcDocuments; }
            set { vrcDocuments = value; }
        }

        /// <summary>
        /// Reads the list directly, so it throws NullReferenceException until DatesDocuments has
        /// been set.
        /// </summary>
        public int DocumentsCount { get { return vrcDocuments.Count; } }

        public int UserId
        {
            get { return vrcUserId; }
            set { vrcUserId = value; }
        }

        public string DeviceName
        {
            get { return vrcDeviceName; }
            set { vrcDeviceName = value; }
        }
        #endregion
    }
}
