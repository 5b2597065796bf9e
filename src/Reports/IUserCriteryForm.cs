using Briraria.Delo.Srch.SrchModels;
using Briraria.Delo.Utils;
using Briraria.Platform.GraphQL.Builder.Parser;

namespace Briraria.Delo.Srch.Reports
{
    /// <summary>
    /// Интерфейс для форм выбора критериев, который возвращает УОДы для пользователя
    /// </summary>
    public interface IUserCriteryForm
    {
        Uod[] GetUodsForUser();
    }
}
