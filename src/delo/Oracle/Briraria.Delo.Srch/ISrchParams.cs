namespace Briraria.Delo.Srch;

/// <summary>
/// Параметры поиска; тип конкретного объекта указан в ISrchProcessor.SrchParamsType
/// </summary>
public interface ISrchParams
{
}
