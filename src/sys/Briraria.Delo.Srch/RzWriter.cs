using System.Net;

namespace Briraria.Delo.Srch.Rz
{
	/// <summary> Основа страниц Razor: сгенерированный код пишет в _tw через Write и WriteLiteral. </summary>
	public class RzWriter
	{
		public TextWriter _tw;

		public virtual Task ExecuteAsync()
		{
			return Task.CompletedTask;
		}

		public void WriteLiteral(string value)
		{
			_tw.Write(value);
		}

		public void Write(object value)
		{
			if (value != null)
				_tw.Write(WebUtility.HtmlEncode(Convert.ToString(value)));
		}
	}
}
