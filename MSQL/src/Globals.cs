/*
 * Process-wide settings that OnStart fills and request handling reads.
 */
namespace MSQL
{
    public class Globals
    {
        public static bool Log;

        public static string LocalStoragePath;
    }
}
