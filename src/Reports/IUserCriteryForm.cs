using Briraria.Delo.Utils;

namespace Briraria.Delo.Srch.Reports
{
    /// <summary>
    /// Интерфейс для форм выбора критериев, который возвращает УОДы для пользователя
    /// </summary>
    public interface IUserCriteryForm
    {
        /// <summary>
        /// Returns the Uod set for the user as an array.
        /// </summary>
        Uod[] GetUodsForUser();
    }
}
