namespace Briraria.Delo.Srch
{
    public interface IMount
    {
        void AutoReg();
    }
}
