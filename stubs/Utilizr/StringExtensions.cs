// Stand-in for the string extensions of the outside library Utilizr.
namespace Utilizr
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
