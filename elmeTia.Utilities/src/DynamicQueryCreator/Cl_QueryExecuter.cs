/*
 * Declares an empty public class with no members.
 */
using NLog;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    public class Cl_QueryExecuter
    {
    }
}
