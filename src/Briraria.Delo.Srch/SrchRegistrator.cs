/*
 * Registers a processor type with the SrchFactory under its full type name, then auto-registers
 * the instance if it implements IMount.
 */
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Srch.Rz;

namespace Briraria.Delo.Srch
{
    public class SrchRegistrator
    {
        public static void Register<T>(T impl) where T : RzWriter, ISrchProcessor, new()
        {
            var sf = StaticServiceProvider.GetService<SrchFactory>();
            sf.Register<T>(typeof(T).FullName);
            if (impl is IMount m)
                m.AutoReg();
        }
    }
}
