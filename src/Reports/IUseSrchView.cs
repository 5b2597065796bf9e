/*
 * Contract for loading a search view entity together with request parameters, and for listing the
 * templates supported for a search kind name.
 */
using System.Collections.Generic;

using Briraria.Delo96.Api.Entities;
using Briraria.Delo.Srch.Srch;

namespace Briraria.Delo.Srch.Reports
{
    public interface IUseSrchView
    {
        void LoadView(SRCH_VIEW_Entity currentView, SrchReqParams srchReqParams);

        IEnumerable<Template> SupportedTemplates(string srchKindName);
    }
}
