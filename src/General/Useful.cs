/*
 * Parses text to an int, returning zero whenever parsing fails.
 */
namespace AIMAPI.Classes.General
{
    public class Useful
    {
        public static int Str2Int(string value)
        {
            var temp = 0;
            int.TryParse(value, out temp);
            return temp;
        }
    }
}
