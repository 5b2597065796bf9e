/*
 * Generic base for search reports rendered through a view template. LoadRequest stores the typed
 * search parameters and the request-parameter lookup, and makes the report its own answer.
 * PrepareAnswerData hands off to Prepare. Render builds a renderer on its first call, from an
 * embedded .cshtml resource named after the concrete type, and renders the report itself as the
 * model.
 */
namespace Briraria.Delo.Srch.Reports;

#nullable disable

public abstract class ProtoReport<TModel, TSrchParams> : ReportBase, ISrchProcessor, IPrepareData, ICriteriesForm, Delo.Abstractions.Http.IResult where TModel : class
{
    public TSrchParams SrchParams;

    public virtual TModel Model
    {
        // Returns the report cast to TModel, which is null when the concrete type is not a TModel;
        // the setter discards any value.
        get => this as TModel;
        set   {  }
    }
    public virtual Uod[] GetUods() => _uods;
    public virtual Delo.Abstractions.Http.IResult Answer { get; set; }
    
    public virtual Delo.Abstractions.Http.IResponseHeaders ResultHeaders { get; set; } = Delo.Abstractions.Http.ResponseHeaders.Html200;
    public Func<string, string> GetRequestParams;
    public string ActionUrl { get; set; }

    public virtual string ViewName => GetType().Name;

    public Type SrchParamsType => typeof(TSrchParams);

    protected ProtoReport()
    {

    }

    public virtual Task LoadRequest(ISrchParams srchParams, Func<string, string> requestParams)
    {
        // The cast throws InvalidCastException when the caller passes parameters of another type.
        SrchParams = (TSrchParams)srchParams;
        GetRequestParams = requestParams;
        Answer = this;
        return Task.CompletedTask;
    }

    public virtual Task PrepareAnswerData(string method)
    {
        return Prepare(method);
    }

    public async Task Render(Delo.Abstractions.Http.IPumpWriter rw)
    {
        // The renderer is built only while none is set, so the template resource is read and
        // compiled once per instance and reused by later calls.
        if (Renderer == null)
        {
            var f = ViewBody();
            Renderer = (await Delo.Abstractions.DI.StaticServiceProvider
                .GetService<Delo.Abstractions.Render.RendererFactory>()
                .GetRenderer(f, GetType(), ViewName))();

        }
        // Stream renderers write bytes to the response stream; all others write text through the
        // text writer.
        if (Renderer is Delo.Abstractions.Render.IStreamRenderer streamRenderer)
            await streamRenderer.Render(Model, rw.Stream);
        else
            await Renderer.Render(Model, rw.TextWriter);
    }

    public Func<string> ViewBody()
    {
        string code = "";
        var assembly = GetType().Assembly;
        // For example, a report class SalesReport in assembly Reports reads the resource
        // "Reports.SalesReport.cshtml", so ViewName overrides change which resource is loaded.
        string resourceName = assembly.GetName().Name + "." + ViewName + ".cshtml";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            using StreamReader reader = new StreamReader(stream);
            code = reader.ReadToEnd();
        }
        // The template is read now, so the returned delegate only hands back the string already
        // read.
        return () => code;
    }

    private static Uod[] _uods = new Uod[] { };
}
