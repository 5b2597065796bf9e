/*
 * Declares a contract for forms that return an array of Uod objects.
 */
namespace Briraria.Delo.Srch
{
    public interface ICriteriesForm
    {
        Uod[] GetUods();
    }
}
