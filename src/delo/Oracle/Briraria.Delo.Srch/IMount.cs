/*
 * Extends the abstract search IMount contract with a parameterless AutoReg call.
 */
namespace Briraria.Delo.Srch
{
    public interface IMount : Abstractions.Srch.IMount
    {
        void AutoReg();
    }
}
