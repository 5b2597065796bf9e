namespace Briraria.Delo.Srch.Reports.Documents
{
    /// <summary>
    /// Построитель документа (Word/PDF или Excel), создаваемый через BuilderHelper
    /// </summary>
    public interface IBuilder
    {
    }
}
