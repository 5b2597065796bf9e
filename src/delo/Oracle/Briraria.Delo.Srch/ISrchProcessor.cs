using Briraria.Delo.Abstractions.Http;
using System.Threading.Tasks;

namespace Briraria.Delo.Srch;

/// <summary>
/// Представляет интерфейс, описывающий методы для выполнения поиска в системе документооборота ДЕЛО
/// </summary>
public interface ISrchProcessor : IPrepareData
{
    /// <summary>
    /// Тип параметров поиска, конкретного для каждого вида Processor'а
    /// </summary>
    Type SrchParamsType { get; }

    /// <summary>
    /// Загружает запрос c параметрами для поиска
    /// </summary>
    /// <param name="srchParams">Интерфейс с параметрами поиска. Тип реального объекта указан в свойстве SrchParamsType</param>
    /// <param name="getRequestParam">Делегат для получения запрашиваемых параметров</param>
    Task LoadRequest(ISrchParams srchParams, Func<string,string> getRequestParam);

    /// <summary>
    /// Содержит генерируемый Processor'ом ответ, который в результате поиска должен быть передан клиенту
    /// </summary>
    IResult Answer { get; }
}
