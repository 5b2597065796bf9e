/*
 * Keeps three registries: result controls, stored view definitions and template library types,
 * each keyed by search kind name. Registering a base control fills the control factories. Through
 * the control itself, it also fills the view definitions and the TemplatesManager skip list.
 * DefaultSrchView first looks for the protected view in the database; if there is none, it saves
 * the registered definition and returns the stored entity. Controls come from a registered
 * factory, or by reflection from the view's BASE_CONTROL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Briraria.Delo.Common;
using Briraria.Delo.Srch.Rz;
using Briraria.Delo.Utils;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch
{
	public class SrchViewFactory
	{
		Dictionary<string, Func<IViewResult>> _known = new Dictionary<string, Func<IViewResult>>();

		public void RegisterBaseControl<T>(params string[] srch_kind_names)
			where T : IViewResult, new()
		{
			var obj = new T() as SrchViewBaseControl;
			if (obj != null)
			{
				// Only SrchViewBaseControl instances supply view definitions and the skip flag;
				// other IViewResult types just get factories.
				RegisterViewToReg(obj);
				RegisterSkipAr(obj, srch_kind_names);
			}

			foreach (var srch_kind_name in srch_kind_names)
				_known[srch_kind_name] = () => new T();
		}

		private void RegisterViewToReg(SrchViewBaseControl obj)
		{
			var views = obj.ViewToRegs;
			if (views == null) return;
			foreach (var view in views)
			{
				// A later definition with the same SRCH_KIND_NAME replaces the earlier one.
				_views[view.SRCH_KIND_NAME] = view;
			}
		}

		private void RegisterSkipAr(SrchViewBaseControl obj, string[] srch_kind_names)
		{
			if (obj.IsSkipAr)
				TemplatesManager.RegisterSkipAr(srch_kind_names);
		}

		/// <summary> регистратура представлений, подготовленных к хранению в БД. </summary>
		private Dictionary<string, SRCH_VIEW_Entity> _views = new Dictionary<string, SRCH_VIEW_Entity>();

		public SRCH_VIEW_Entity DefaultSrchView(string srchKindName)
		{
			var q = new Query<SRCH_VIEW_Entity>();
			q.SetCriterion(v => v.SRCH_KIND_NAME, srchKindName);
			// Only a view with PROTECTED equal to 1 counts as the default, and the first match is
			// taken.
			q.SetCriterion(v => v.PROTECTED, 1);
			var sv = q.Search().FirstOrDefault();
			if (sv == null)
				sv = TryRegisterView(srchKindName);
			return sv;
		}

		public SRCH_VIEW_Entity TryRegisterView(string srchKindName)
		{
			if (_views.TryGetValue(srchKindName, out var view))
			{
				var ch = new Changes();
				// Temporary ISNs link the view and its descriptions before saving; after Save,
				// SequenceMap maps the view's temporary ISN to the stored one, which is then
				// reloaded.
				view.ISN_VIEW = ch.CreateTempISN();
				foreach (var desc in view.SRCH_VIEW_DESC_List)
				{
					desc.ISN_VIEW_DESC = ch.CreateTempISN();
					desc.ISN_VIEW = view.ISN_VIEW;
				}
				ch.Put(new SRCH_VIEW_TRule() { ObjectRef = view.Ref, not_personal = true });
				ch.Put(view);
				ch.Save();
				return new SRCH_VIEW_Ref(ch.SequenceMap.GetFixed(view.ISN_VIEW)).Entity;
			}

			// Null when no definition was registered for this kind.
			return null;
		}

		public IViewResult CreateResutControl(SRCH_VIEW_Entity view)
		{
			var kind = view.SRCH_KIND_NAME;
			string baseControl = view.BASE_CONTROL;
			if (string.IsNullOrEmpty(baseControl))
			{
				if (_known.TryGetValue(kind, out var factoryFunc))
					return factoryFunc();

				throw AppTrace.Err("Нереализованный результат поиска {0}", kind);
			}

			// BASE_CONTROL holds "type,assembly": for "Ns.Grid,Ns.Lib", type Ns.Grid is looked up
			// in the already loaded assembly whose name equals "Ns.Lib" exactly.
			var sp = baseControl.Split(new[] { ',' });
			var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == sp[1]);
			var type = assembly.GetType(sp[0]);
			return (IViewResult)Activator.CreateInstance(type);
		}

		/// <summary> Построить перечень шаблонов для вывода, поддерживаемых поиском. </summary>
		public IEnumerable<Template> GetTemplates(SRCH_VIEW_Entity view)
		{
			var o = CreateResutControl(view);
			if (o is IUseSrchView v)
				return v.SupportedTemplates(view.SRCH_KIND_NAME);
			// Null when the control does not implement IUseSrchView.
			return null;
		}

		public List<Assembly> assemblies = new List<Assembly>();

		public Assembly LoadViewsDll(Assembly assembly)
		{
			assemblies.Add(assembly);
			return assembly;
		}

		public T GetView<T>(string name)
		{
			// Assemblies are searched in the order added, and the first one defining the full type
			// name wins.
			foreach (var assembly in assemblies)
			{
				var type = assembly.GetType(name);
				if (type != null)
				{
					return (T)Activator.CreateInstance(type);
				}
			}
			throw new NotImplementedException("не найдено представление " + name);
		}

		public void RegisterLib<T>(params string[] srchKindNames) where T : RzLib, new()
		{
			// The first call adds FeLib under kind "*", so LibsBySrchKindName returns it for every
			// kind, ahead of later entries.
			if (_Libs.Count == 0)
			{
				assemblies.Add(typeof(FeLib).Assembly);
				_Libs.Add(new LibReg { SrchKindName = "*", ViewName = typeof(FeLib).FullName });
			}

			var assembly = typeof(T).Assembly;
			if (!assemblies.Contains(assembly))
				assemblies.Add(assembly);

			var lib = new T();

			foreach (var srchKindName in srchKindNames)
				_Libs.Add(new LibReg { SrchKindName = srchKindName, ViewName = typeof(T).FullName });
		}

		private class LibReg
		{
			internal string SrchKindName;
			internal string ViewName;
		}

		/// <summary> Регистрация заменителей блоков шаблона по имени вида поиска. </summary>
		private List<LibReg> _Libs = new List<LibReg>();

		public IEnumerable<string> LibsBySrchKindName(string srchKindName)
		{
			foreach (var name in _Libs
				.Where(lr => lr.SrchKindName == srchKindName || lr.SrchKindName == "*")
			)
				yield return name.ViewName;
		}
	}
}
