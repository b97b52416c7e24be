/*
 * Version constants; kLogTag is the prefix that MIGSUtils puts on every message it logs.
 */
namespace Cytera.MIGS
{
    public class MIGSClientVersion
    {
        public static string kVersionNumber = "1.0.10";
        public static string kVersionDate = "(2013-12-10)";
        public static string kLogTag = "[MIGSClient " + kVersionNumber + "]";
    }
}
