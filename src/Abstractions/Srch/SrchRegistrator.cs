using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Srch;
using Briraria.Delo.Srch.Rz;

namespace Briraria.Delo.Abstractions.Srch
{
    public class SrchRegistrator
    {
        /// <summary>
        /// Метод регистрации расширений поиска
        /// </summary>
        /// <typeparam name="T">Тип, наследуемый от RzWriter и реализующий ISrchProcessor</typeparam>
        /// <param name="impl">Экземпляр типа</param>
        public static void Register<T>(T impl) where T : RzWriter, ISrchProcessor, new()
        {
            var factory = StaticServiceProvider.GetService<SrchFactory>();
            factory.Register<T>(typeof(T).FullName!);
            if (impl is IMount mount)
                mount.AutoReg();
        }
    }
}
