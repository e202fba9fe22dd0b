/*
 * Presenter that fills properties of an I_Config view from static ClM_Config calls. Each method
 * makes one call and assigns its result to the view. The catch blocks rethrow with throw;, so
 * exceptions reach the caller unchanged with their stack trace, and nothing is assigned when the
 * call fails.
 */
using System;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Presenter
{
    class ClP_Config
    {
        private readonly I_Config vrcView;

        public ClP_Config(I_Config vrpView) 
        {
            this.vrcView = vrpView;
        }

        public void GetConfiguration()
        {
            try
            {
                this.vrcView.ConfigurationData = ClM_Config.GetConfiguration();
            }
            catch 
            {
                throw;
            }
        }

        public void GetSubUsers(String vrpConnectionString)
        {
            try
            {
                this.vrcView.SubUsers = ClM_Config.GetSubiektUsers(vrpConnectionString);
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// This overload passes a caller-built ClE_Config through instead of using the
        /// parameterless lookup.
        /// </summary>
        public void GetConfiguration(ClE_Config vrpConfiguration)
        {
            try
            {
                this.vrcView.ConfigurationData = ClM_Config.GetConfiguration(vrpConfiguration);
            }
            catch
            {
                throw;
            }
        }

        public void GetPriceLevels(String vrpConnectionString)
        {
            try
            {
                this.vrcView.PriceLevels = ClM_Config.GetPriceLevels(vrpConnectionString);
            }
            catch
            {
                throw;
            }
        }

        public void GetPriceLevelsNexo(String vrpConnectionString)
        {
            try
            {
                // Writes the same PriceLevels property as GetPriceLevels, so whichever of the two
                // ran last decides what the view holds.
                this.vrcView.PriceLevels = ClM_Config.GetPriceLevelsNexo(vrpConnectionString);
            }
            catch
            {
                throw;
            }
        }
    }
}
