/*
 * Libraries join a consumer in AppendTemplates, which runs ExecuteAsync to completion; Attach then
 * points each joined library at one shared TextWriter and chains their AddRowData handlers into
 * one delegate.
 */
using Briraria.Delo.Srch.Rz;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace Briraria.Delo.Srch.Rz
{
	public abstract class RzLib : RzWriter
	{
		protected RzLibConsumer Consumer;

		public abstract void AddRowData(object row);

		public virtual void AppendTemplates(RzLibConsumer consumer, string srchKindName)
		{
			Consumer = consumer;
			consumer.Libs.Add(this);

			// Output of this run goes to a StringWriter disposed right after it, so it is not
			// kept.
			using (var writer = _tw = new StringWriter())
				ExecuteAsync().Wait();
		}
	}

	public class RzLibConsumer
	{
		public string SrchKindName;
		public Dictionary<string, ViewBlock> tmpls = new Dictionary<string, ViewBlock>();
		public List<RzLib> Libs = new List<RzLib>();
		public Action<object> AddRowData;

		public Action this[string key, string desLabel = null]
		{
			set
			{
				// A repeated key replaces the earlier block.
				tmpls[key] = new ViewBlock { Render = value };
			}
		}

		public void Attach(TextWriter tw)
		{
			foreach (var lib in Libs)
			{
				lib._tw = tw;
				AddRowData += lib.AddRowData;
			}
		}
	}
}
