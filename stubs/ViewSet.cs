/*
 * Stand-in for the original's table of hidden strings: it decodes nothing. Each id comes back as its
 * own digits, so every hidden value stays distinct and comparable: ReplacePlugin(7169) == "7169".
 */
namespace AIMAPI
{
    internal static class ViewSet
    {
        public static string ReplacePlugin(int id)
        {
            return id.ToString();
        }
    }
}
