/*
 * Resolves search processors by name, caching one task per name that yields a factory delegate.
 * Names registered in advance resolve directly. For other names, RendererFactory turns source code
 * from SourceCodeProvider into a renderer, and that renderer's model activator creates the
 * processor. Since the task is cached, later calls await the finished task and only invoke the
 * delegate.
 */
using Briraria.Delo.Abstractions.Compile;
using Briraria.Delo.Abstractions.Render;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Briraria.Delo.Srch
{
	public class SrchFactory
	{
		public SrchFactory(SourceCodeProvider sourceCodeProvider, RendererFactory rendererFactory)
		{
			SourceCodeProvider = sourceCodeProvider;
			RendererFactory = rendererFactory;
		}
		private SourceCodeProvider SourceCodeProvider;
		private RendererFactory RendererFactory;

		ConcurrentDictionary<string, Task<Func<ISrchProcessor>>> known = new();

		public async Task<ISrchProcessor> ChooseProcesor(string processor, string method)
		{
			if (!known.ContainsKey(processor))
			{
				if (SourceCodeProvider.GetSourceCode(processor, out var sourceCodeT))
					known[processor] = BuildAsync(processor, sourceCodeT);
			}
			// When no source is found and nothing was registered, this indexer throws
			// KeyNotFoundException.
			var func = await known[processor];
			return func();
		}

		private async Task<Func<ISrchProcessor>> BuildAsync(string view, Task<string> sourceCodeT)
		{
			var sourceCode = await sourceCodeT;
			var m = RendererFactory.GetRenderer(() => sourceCode, null, view);
			return await Wrap(m);
		}

		private static async Task<Func<ISrchProcessor>> Wrap(Task<Func<IRenderer>> func)
		{
			var f = await func;
			var ma = f() as IModelActivator;
			return () => ma.CreateModel() as ISrchProcessor;
		}

		/// <summary>
		/// Replaces any cached or previously registered entry for the same name.
		/// </summary>
		public void Register(string processor, Task<Func<ISrchProcessor>> factoryFunc)
		{
			known[processor] = factoryFunc;
		}

		public void Register<T>(string processor = null)
			where T : ISrchProcessor, new()
		{
			var name = processor ?? typeof(T).Name;
			Func<ISrchProcessor> factoryFunc = () => new T();
			Register(name, Task.FromResult(factoryFunc));
		}
	}
}
