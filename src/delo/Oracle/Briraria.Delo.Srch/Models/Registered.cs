namespace Briraria.Delo.Srch.Models;

/// <summary>
/// Отчёт, известный системе (зарегистрированный через AutoReg)
/// </summary>
public class Registered
{
    public string SrchKindName { get; set; }

    public string RequestName { get; set; }

    public long SrchGroup { get; set; }

    public long Version { get; set; }

    public string Params { get; set; }
}

public enum RegistrationResult
{
    Added,
    Updated,
    Unchanged
}

/// <summary>
/// Итог регистрации отчёта в БД
/// </summary>
public class RegisteredStatus
{
    public string SrchKindName { get; set; }

    public long IsnRequest { get; set; }

    public RegistrationResult Result { get; set; }
}

/// <summary>
/// Итог добавления отчётов в их группы
/// </summary>
public class ReportGroupAdded
{
    public int Added { get; set; }
}
