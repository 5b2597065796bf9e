/*
 * ITemplatable reports the templates a component supports. ITemplatesLibrary adds reading from an
 * XmlDocument and registering global and ordinary functions into a DataScope.
 */
using System.Collections.Generic;
using System.Xml;

namespace Briraria.Delo.Srch.Reports
{
    public interface ITemplatable
    {
        IEnumerable<Template> SupportedTemplates();
    }

    public interface ITemplatesLibrary : ITemplatable
    {
        void Read(XmlDocument xml);

        void RegisterGlobalFunctions(Briraria.Delo.Utils.DataScope ds);

        void RegisterFunctions(Briraria.Delo.Utils.DataScope ds);
    }
}
