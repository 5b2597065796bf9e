namespace Briraria.Delo.Srch.Models;

/// <summary>
/// Запрос сравнения параметров отчёта с сохранёнными в БД
/// </summary>
public class ComprasionRequest
{
    public long RequestId { get; set; }

    public List<ComprasionRequestParams> Params { get; set; } = new();
}

public class ComprasionRequestParams
{
    public string CRITERY_NAME { get; set; }

    public string VALUE { get; set; }
}
