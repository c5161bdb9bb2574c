/*
 * Holds one public static flag, m_shutdown, shared process-wide.
 */
namespace X1ContentExport
{
    static class Shutdown
    {
        public static bool m_shutdown;
    }
}
