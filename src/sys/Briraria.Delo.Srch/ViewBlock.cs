namespace Briraria.Delo.Srch.Rz
{
	/// <summary> Блок шаблона, выводимый библиотекой в писатель потребителя. </summary>
	public class ViewBlock
	{
		/// <summary>
		/// A public field, so null until assigned; invoking it then throws.
		/// </summary>
		public Action Render;
	}
}
