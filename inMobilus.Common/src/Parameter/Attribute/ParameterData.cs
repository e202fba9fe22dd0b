/*
 * Marks a parameter property with the stored parameter's name, a description and an optional
 * default value, all fixed at construction and exposed read-only. inMobilusParameters reads Name
 * and Description to register, read and write parameters. It does not read DefaultValue.
 */
using System;

namespace inMobilus.Common.Parameter.Attribute
{
    public class ParameterData: System.Attribute
    {
        private string vrcName;
        private string vrcDescription;
        private object vrcDefaultValue;
        
        public ParameterData(string vrpName, string vrpDescription, object vrpDefaultValue = null)
        {
            vrcName = vrpName;
            vrcDescription = vrpDescription;
            vrcDefaultValue = vrpDefaultValue;
        }

        public string Name
        {
            get
            {
                return vrcName;
            }
        }

        public string Description
        {
            get
            {
                return vrcDescription;
            }
        }

        public object DefaultValue
        {
            get
            {
                return vrcDefaultValue;   
            }
        }
    }
}
