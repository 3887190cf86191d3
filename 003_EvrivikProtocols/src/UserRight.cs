/*
 * Named user right levels as unsigned integers, from zero for None up to 10000 for Manufacturer.
 */
namespace Evrivik.Protocols
{
    public static class UserRight
    {
        public const uint Manufacturer = 10000;
        public const uint Administrator = 8000;
        public const uint PowerUser = 5000;
        public const uint User = 1000;
        public const uint Registered = 1;
        public const uint None = 0;
    }
}
