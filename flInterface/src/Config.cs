/*
 * Global static switches; each one is false until some code assigns it.
 */
namespace flInterface
{
    public static class Config
    {
        public static bool IsVelrovio;
        public static bool IsLkJalbevik;
        public static bool IsIntern;
    }
}
