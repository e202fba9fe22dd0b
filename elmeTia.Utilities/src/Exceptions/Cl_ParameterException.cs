using System;

namespace elmeTia.Utilities.Exceptions
{
    /// <summary>
    /// A parameter was asked for by a name its program never declared.
    /// </summary>
    public class Cl_ParameterException : Exception
    {
        public Cl_ParameterException(string vrpParameterName)
            : base(string.Format("Parametr {0} nie został zainicjalizowany.", vrpParameterName))
        {
            ParameterName = vrpParameterName;
        }

        public string ParameterName { get; private set; }
    }
}
