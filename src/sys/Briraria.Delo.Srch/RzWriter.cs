/*
 * Gives Razor-generated code the write calls it emits. Literals go to _tw unchanged, while Write
 * HTML-encodes its value and skips null. An attribute is written as its prefix, then each value
 * with its own prefix, then the suffix saved by BeginWriteAttribute, so each EndWriteAttribute
 * must follow its matching Begin.
 */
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

		private string _attributeSuffix;

		public void BeginWriteAttribute(string name, string prefix, int prefixOffset, string suffix, int suffixOffset, int attributeValuesCount)
		{
			_attributeSuffix = suffix;
			_tw.Write(prefix);
		}

		public void WriteAttributeValue(string prefix, int prefixOffset, object value, int valueOffset, int valueLength, bool isLiteral)
		{
			_tw.Write(prefix);
			if (isLiteral)
				_tw.Write(value);
			else
				Write(value);
		}

		public void EndWriteAttribute()
		{
			_tw.Write(_attributeSuffix);
		}
	}
}
