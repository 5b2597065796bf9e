/*
 * Provides, for one search kind, template blocks that render the current row. ExecuteAsync takes
 * the kind's non-empty templates from TemplatesManager and registers one writer per template on
 * Consumer. Each writer evaluates its template, HTML-encoded, against the row last passed to
 * AddRowData and writes the result to _tw. AppendTemplates must run first so the kind name is
 * known.
 */
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Utils;

namespace Briraria.Delo.Srch.Rz
{
	/// <summary> Библиотека по умолчанию: блоки шаблонов вида поиска, выводимые для текущей строки. </summary>
	public class FeLib : RzLib
	{
		private readonly FormatExpression _formater = new FormatExpression("{$templ}").PutValue("$encode", "html");
		private readonly DataScope _scope = new DataScope(new IDataSource[0]);
		private string _srchKindName;
		private object _row;

		public override void AddRowData(object row)
		{
			_row = row;
		}

		public override void AppendTemplates(RzLibConsumer consumer, string srchKindName)
		{
			_srchKindName = srchKindName;
			base.AppendTemplates(consumer, srchKindName);
		}

		public override Task ExecuteAsync()
		{
			var templatesManager = StaticServiceProvider.GetService<TemplatesManager>();
			templatesManager.RegisterFunctions(_scope, _srchKindName);
			var templates = templatesManager.SupportedTemplates(_srchKindName)
				.Where(t => !string.IsNullOrEmpty(t.Body)).ToList();
			foreach (var t in templates)
				_formater.LocalScope.PutValue(t.Name, t.Body.Trim());
			foreach (var t in templates)
			{
				var expression = "{" + t.SOURCE + "=>" + t.Body.Trim() + "}";
				Consumer[t.Name, t.DesignerLabel] = () =>
				{
					// _scope is shared by all the writers, so $templ is set again right before
					// each evaluation.
					_scope.PutValue("$templ", expression);
					_tw.Write(_formater.Eval(_row, _scope));
				};
			}
			return Task.CompletedTask;
		}
	}
}
