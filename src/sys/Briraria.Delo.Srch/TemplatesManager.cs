using Briraria.Delo.Common;
using Briraria.Delo.Utils;
using Briraria.Delo96.Api.Entities.Helpers;
using System.Linq;
using System.Xml;
using Briraria.Delo96.Api.Entities;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Srch
{
	public class TemplatesManager
	{
		/// <summary> Набор регистрируемых библиотек. Каждая из них регистрирует блоки шаблонов, выполняющих определенные задачи. </summary>
		List<ITemplatesLibrary> _known = new List<ITemplatesLibrary>();

		/// <summary>
		/// The main resource is named after T's full name. Extra resources are read into the same
		/// document one after another. Registration order decides template order.
		/// </summary>
		public void RegisterLibrary<T>(T lib, params string[] addResources)
			where T : ITemplatesLibrary
		{
			var doc = new XmlDocument();
			doc.LoadXml(GetResource(typeof(T)));
			lib.Read(doc);
			foreach (var resource in addResources)
			{
				doc.LoadXml(GetResource(typeof(T), resource));
				lib.Read(doc);
			}
			lib.RegisterGlobalFunctions(FormatExpression.GlobalScope);
			_known.Add(lib);
		}

		static readonly HashSet<string> _skipAr = new HashSet<string>();

		public static void RegisterSkipAr(params string[] srchKindNames)
		{
			foreach (var srchKindName in srchKindNames)
				_skipAr.Add(srchKindName);
		}

		/// <summary>
		/// Resource name is the type's full name, or the given name, plus ".xml", e.g. "Ns.Lib" →
		/// "Ns.Lib.xml". It is looked up in the type's assembly.
		/// </summary>
		private static string GetResource(Type t, string name = null)
		{
			using (var s = t.Assembly.GetManifestResourceStream((name ?? t.FullName) + ".xml"))
			{
				if (s == null)
					throw AppTrace.Err("Не найдена сборка или ресурс '{0}'.xml", name ?? t.FullName);
				return new System.IO.StreamReader(s).ReadToEnd();
			}
		}

		/// <summary> Собрать полный набор пригодных шаблонов из зарегистрированных библиотек. </summary>
		private void PrepareViewBlocks(List<Template> viewBlocks)
		{
			foreach (var lib in _known)
				viewBlocks.AddRange(lib.SupportedTemplates());
		}

		/// <summary> Скомпоновать перечень шаблонов, учитывая их назначение - поддерживать варианты вывода или - быть вариантами дизайнера. Компоновка такова, что бы использовать зомбированные блоки только в режиме дизайнер. Блоки дизайнера можно маскировать текстом "(альтернативный вид)" </summary>
		private void DistinctSupportedTemplates(List<Template> templates)
		{
			// For names that occur both with and without BuildVariant, the first BuildVariant
			// template takes the place of each plain one. Names with only BuildVariant templates
			// stay. Example: [A, B, A(v1), A(v2)] → [A(v1), B].
			var priorityTemplateByName = templates
				.GroupBy(t => t.Name)
				.Where(g => g.Any(t => t.BuildVariant != null) && g.Any(t => t.BuildVariant == null))
				.ToDictionary(g => g.Key, g => g.First(t => t.BuildVariant != null));

			templates.RemoveAll(t => t.BuildVariant != null && priorityTemplateByName.ContainsKey(t.Name));

			for (var i = 0; i < templates.Count; i++)
				if (templates[i].BuildVariant == null && priorityTemplateByName.ContainsKey(templates[i].Name))
					templates[i] = priorityTemplateByName[templates[i].Name];
		}

		/// <summary>Определяет набор шаблонов, пригодных для заениы дизайнерских в виде из поиска </summary>
		/// <param name="srch_kind_name">Имя типа поиска, по которому подбираются компоненты </param>
		/// <returns>компоненты, пригодные для показа в дизайнере, что бы заменить дизайнерский вид</returns>
		/// <remarks>Контролы компонентов максимально просты и целезначительны. Например, есть контрол
		/// для скроллера, есть для строчки заголовка. Макешаблоны обоймы разделены
		/// поределенным разграничителем на группы шаблонов, пригодных для показа в этой обойме.
		/// Правоприменительные функции и механизмы разделения этих групп упаковываются в виде контролов
		/// доступных в дизайнере листалки.</remarks>
		public System.Collections.Generic.IEnumerable<Template> SupportedTemplates(string srch_kind_name)
		{
			// The cached list is shared for one minute per kind, so callers must not modify it.
			if (WorkContext.Current.Cache["supTemplate " + srch_kind_name] is List<Template> newResult)
				return newResult; // вернём закешированный результат

			newResult = new List<Template>();

			var newGroup = "-";
			var doNotask = false;

            var viewBlocks = new List<Template>();

			PrepareViewBlocks(viewBlocks);

			foreach (var block in viewBlocks)
			{
				// A block with a group and an empty body is a group header. It starts a new group,
				// and if its kinds exclude this kind, everything up to the next header is skipped.
				// Blocks before any header get group "-".
				if (block.Group.HasValue() && string.IsNullOrEmpty(block.Body))
				{
					newGroup = block.Group;
					doNotask = block.SrchKindNames.HasValue() && !block.SrchKindNames.Contains(srch_kind_name);
				}
				else if (!doNotask)
				{
					// Blocks without a kinds list apply to every kind.
					if (!block.SrchKindNames.HasValue() || block.SrchKindNames.Contains(srch_kind_name))
					{
						newResult.Add(block);
                        block.Group = newGroup;
					}
				}
			}

			// очищаем дубликаты шаблонов
			DistinctSupportedTemplates(newResult);
			// Classifier templates are added after deduplication, so they are never merged.
			if (!_skipAr.Contains(srch_kind_name))
				MountArCategory(newResult);

			// кешируем этот результат на минуту
			WorkContext.Current.Cache.Insert("supTemplate " + srch_kind_name, newResult, TimeSpan.FromMinutes(1));

			return newResult;
		}

		protected virtual void MountArCategory(List<Template> lst)
		{
			string DefaultGroup = "";
			// добавить макешаблоны справочника классификаторов.
			var ars = Srch_Helper.ArCategories().Where(c => c.KIND != ClassifEntity.KindEnum.Classification).ToList();
            FillLayer(ars, 0, lst, ref DefaultGroup);
		}

		/// <summary>
		/// Depth-first walk from the roots (ISN_HIGH_NODE 0). Entries with IS_NODE 0 become the
		/// group label. Because curGroup is passed by ref, a label set inside a subtree carries
		/// over to later siblings. ISN_AR_DESCRIPT 42 gives the name "AR_DESCRIPT.42".
		/// </summary>
		private void FillLayer(List<AR_CATEGORY_Entity> all, long isn_high_node, List<Template> lst, ref string curGroup)
		{
			foreach (var item in all.Where(k => k.ISN_HIGH_NODE == isn_high_node))
			{
				if (item.IS_NODE == 0)
					curGroup = item.CLASSIF_NAME;
				else
					lst.Add(new Template() { Group = curGroup, DesignerLabel = item.CLASSIF_NAME, Name = string.Format("AR_DESCRIPT.{0}", item.ISN_AR_DESCRIPT) });
				FillLayer(all, item.ISN_NODE, lst, ref curGroup);
			}
		}

		/// <summary> Получить конфигурацию блока шаблона </summary>
		public Template GetTemplate(string blockId, string srch_kind_name)
		{
			// When names repeat, the last template wins. Print-only blocks (ForPrintOnly "1") are
			// never returned.
			return SupportedTemplates(srch_kind_name).LastOrDefault(t => t.Name == blockId && t.ForPrintOnly != "1");
		}

		/// <summary>Регистрация функций в пользовательских шаблонах </summary>
		public void RegisterFunctions(DataScope pageScope, string srchKindName)
		{
			foreach (var lib in _known)
				lib.RegisterFunctions(pageScope);
		}
	}
}
