namespace Briraria.Delo.Srch.Reports.DocumentFragments;

/// <summary>
/// Набор флагов, определяющих, какие свойства стиля применять к ячейке.
/// </summary>
public class StyleFlagFragment
{
    /// <summary>
    /// Применять стиль шрифта.
    /// </summary>
    public bool Font { get; set; }

    /// <summary>
    /// Применять стиль границ ячейки.
    /// </summary>
    public bool Borders { get; set; }

    /// <summary>
    /// Применять жирный шрифт.
    /// </summary>
    public bool FontBold { get; set; }

    /// <summary>
    /// Применять выравнивание по горизонтали.
    /// </summary>
    public bool HorizontalAlignment { get; set; }

    /// <summary>
    /// Применять выравнивание по вертикали.
    /// </summary>
    public bool VerticalAlignment { get; set; }

    /// <summary>
    /// Применять перенос текста.
    /// </summary>
    public bool WrapText { get; set; }

    /// <summary>
    /// Применять поворот текста.
    /// </summary>
    public bool Rotation { get; set; } 
}
