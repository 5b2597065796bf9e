using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Briraria.Delo.Utils;

namespace Briraria.Delo.Srch
{
	/// <summary> Описывает шаблоны выдачи результата. Может быть сериализован как ответ на запрос </summary>
	public class Templates
	{
		List<Template> templateList = new List<Template>();
		public List<Template> Items => templateList;
	}

	/// <summary> Описывает отдельный шаблон. Сериализуется как блок ответа на запрос о шаблонах. </summary>
	public class Template
	{
		/// <summary> Имя для обработки. </summary>
		[XmlAttribute]
		public string Name { get; set; }
		/// <summary> Текст шаблона. Может, быть атрибутом или содержимым тега. В случае атрибута сразу пригоден для обработки. Данные с тегами, пригодны для отображения. </summary>
		[XmlAttribute]
		public string Body { get; set; }
		/// <summary> Определения для дополнительного механизма шаблонов, управляемых метаданными. </summary>
		[XmlAttribute]
		public string SOURCE { get; set; }
		/// <summary> Приклеено дизайнером для определения отличий шаблонов. </summary>
		[XmlAttribute]
		public string DesignerLabel { get; set; }
		/// <summary> Имя колонки для экспорта в excel. </summary>
		[XmlAttribute]
		public string DefaultColumnName { get; set; }
		/// <summary> Запрет вывода в визуальный просмотр. </summary>
		[XmlAttribute]
		public string ForPrintOnly { get; set; }
		/// <summary> Запрет вывода в дизайнер. </summary>
		[XmlAttribute]
		public string BuildVariant { get; set; }
		/// <summary> Параметры блока в дизайнере. </summary>
		[XmlAttribute]
		public string Params { get; set; }
		/// <summary> Дизайнерский контрол. </summary>
		[XmlAttribute]
		public string ParamsDesignerControl { get; set; }
		/// <summary> Свойство сортировки. </summary>
		[XmlAttribute]
		public string OrderBy { get; set; }
		/// <summary> Колонка сортировки. </summary>
		[XmlAttribute]
		public string OrderByName { get; set; }
		///<summary>Наименование элемента сортировки</summary>
		[XmlAttribute]
		public string SortName { get; set; }
		/// <summary> Поддерживаемые виды поисков. </summary>
		[XmlAttribute]
		public string SrchKindNames { get; set; }
		/// <summary> Константы. </summary>
		[XmlAttribute]
		public string Zone { get; set; }
		/// <summary> Разграничитель. </summary>
		[XmlAttribute]
		public string Group { get; set; }

		public bool IsDelimeter()
		{
			return Name.StartsWith("$delim");
		}
	}

	public class TemplatesLibrary : ITemplatesLibrary, ITemplatable
	{
		protected List<Template> Templates = new List<Template>();

		public virtual void RegisterFunctions(DataScope ds)
		{
		}

		/// <summary> добавляет в глобальную область видимости вспомогательные функции </summary>
		public virtual void RegisterGlobalFunctions(DataScope scope)
		{
			scope.RegisterFunc<string>("HtmlDecode()", (data) => System.Web.HttpUtility.HtmlDecode(data));
			scope.RegisterFunc<string>("HtmlEncode()", (data) => System.Web.HttpUtility.HtmlEncode(data));
		}

		public System.Collections.Generic.IEnumerable<Template> SupportedTemplates()
		{
			return Templates;
		}

		/// <summary>Побходит по макшаблонам и добавляеит их в Templates</summary>
		/// <param name="xml">Xml с макешаблонами</param>
		public virtual void Read(XmlDocument xml)
		{
			XmlSerializer ser = new XmlSerializer(typeof(Template));
			foreach (XmlNode node in xml.SelectNodes("/Templates/Template").OfType<XmlNode>())
			{
				using (var xnr = new XmlNodeReader(node))
				{
					var template = (Template)ser.Deserialize(xnr);
					if (string.IsNullOrEmpty(template.Body))
						template.Body = node.InnerXml.Trim()
							.Replace("&lt;", "<").Replace("&gt;", ">");
					Templates.Add(template);
				}
			}
		}
	}
}
