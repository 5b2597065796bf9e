/*
 * Lets a search extension run extra registration after SrchRegistrator.Register registers it.
 */
namespace Briraria.Delo.Abstractions.Srch
{
    public interface IMount
    {
        /// <summary>
        /// Register calls this after adding the type to SrchFactory.
        /// </summary>
        void AutoReg();
    }
}
