/*
 * Throws ArgumentNullException carrying the given message when an object is null.
 */
namespace Briraria.Delo.Srch.Helpers;

public static class ObjectValidator
{
    public static void EnsureObjectIsNotNull(object obj, string message)
    {
        if (obj == null)
            throw new ArgumentNullException(null, message);
    }
}
