/*
 * Gives the whole process lazily created, shared access to one inMobilusCommon instance with its
 * license, an event log handler built on it, and the parameter store built from its license. Each
 * static getter creates its object on first use and returns that same object afterwards. Log and
 * InMobilusParameters both go through Common, so calling either one first still creates and
 * licenses Common.
 */
using inMobilus.Common.Parameter;
using inMobilus.Common.License;
using elmeTia.Utilities;
using elmeTia.Utilities.Log.ExceptionHandler;

namespace inMobilus.Common.Common
{
    public class inMobilusCommon : Cl_CommonBase
    {
        private static inMobilusCommon vrsCommon;
        private static inMobilusParameters vrsInMobilusParameters;
        private static Cl_EventLogHandler vrcLog;

        public override string ProgramVersion
        {
            get
            {
                return "1.25.3.2";
            }
        }

        public override string ProgramName
        {
            get
            {
                return "inMobilus";
            }
        }

        public static Cl_EventLogHandler Log
        {
            get
            {
                if (vrcLog == null)
                {
                    vrcLog = new Cl_EventLogHandler(Common);
                }

                return vrcLog;
            }
        }

        public static inMobilusCommon Common
        {
            get
            {
                if (vrsCommon == null)
                {
                    vrsCommon = new inMobilusCommon();
                    // This runs before the instance is returned, so every caller, including the
                    // InMobilusParameters getter, sees Common only after SetLicense has run.
                    vrsCommon.SetLicense(new inMobilusLicence());
                }

                return vrsCommon;
            }
        }

        public static inMobilusParameters InMobilusParameters
        {
            get
            {
                if (vrsInMobilusParameters == null)
                {
                    vrsInMobilusParameters = new inMobilusParameters(Common.CurrentLicense);
                }

                return vrsInMobilusParameters;
            }
        }
    }
}
