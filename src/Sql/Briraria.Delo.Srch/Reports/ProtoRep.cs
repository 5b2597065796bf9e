/*
 * Base for search reports that write output through RzWriter. LoadRequest stores SrchReqParams,
 * builds a CriteriesHelper when the report is an ICriteriesForm, and makes the report its own HTML
 * answer. PrepareAnswerData routes "Drill", "validate" and every other method name to
 * MakeDrillAnswer, Validate or Fill. Those run overridable async hooks against a scoped
 * no-tracking data context. Render then points the writer at the response and executes the
 * template. The class also offers JSON save/load through SrchParams.FilePath, Uod factories, and
 * AutoReg overloads that store the report as a search request in SrchMemoryStore.
 */
namespace Briraria.Delo.Srch.Reports;

#nullable disable
public class ProtoRep : RzWriter, ISrchProcessor, IPrepareData, Delo.Abstractions.Http.IResult, Srch.ISupportCancellationToken
{
    public SrchReqParams SrchParams;

    public Func<string, string> GetRequestParam;
    public Type SrchParamsType => typeof(SrchReqParams);

    /// <summary>
    /// Stays null unless the report implements ICriteriesForm; subclasses that read it rely on
    /// that.
    /// </summary>
    public CriteriesHelper Criteries { get; private set; }

    public Delo.Abstractions.Http.IResult Answer { get; set; }
    public Delo.Abstractions.Http.IResponseHeaders ResultHeaders { get; set; }

    /// <summary>
    /// Checked before and after each stage, so cancellation stops work between steps.
    /// </summary>
    public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

    public Task LoadRequest(ISrchParams srchParams, Func<string, string> getRequestParam)
    {
        CancellationToken.ThrowIfCancellationRequested();
        SrchParams = (SrchReqParams)srchParams;
        GetRequestParam = getRequestParam;
        if (this is ICriteriesForm c)
        {
            Criteries = new();
            Criteries.Uods = c.GetUods();
            Criteries.SrchParams = SrchParams;
        }
        Answer = this;
        ResultHeaders = Delo.Abstractions.Http.ResponseHeaders.Html200;
        return Task.CompletedTask;
    }

    public virtual Task PrepareAnswerData(string method)
    {
        CancellationToken.ThrowIfCancellationRequested();
        // Method names are matched case-sensitively; anything else counts as a fill request.
        if (method == "Drill")
        {
            // The drill token comes from the "drill" request parameter, so LoadRequest must have
            // set GetRequestParam.
            var token = GetRequestParam.Invoke("drill");
            MakeDrillAnswer(token);
        }
        else if (method == "validate")
            Validate();
        else
            Fill(method);
        return Task.CompletedTask;
    }

    public virtual void Fill(string method)
    {
        CancellationToken.ThrowIfCancellationRequested();
        // The scope is disposed when Fill returns, so the context given to FillAsync must not be
        // kept past it.
        using var scope = Delo.Abstractions.DI.StaticServiceProvider.ServiceProvider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<Delo.Platform.Storage.Model.IDataContext>();
        // Queries run without change tracking, since reports only read.
        context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        // WhenAny over one task completes with that task. Wait blocks until FillAsync ends,
        // rethrowing its failure wrapped in AggregateException, or throws
        // OperationCanceledException once the token is canceled.
        Task.WhenAny(FillAsync(method, context, scope)).Result.Wait(CancellationToken);
        CancellationToken.ThrowIfCancellationRequested();
    }

    public virtual void Validate()
    {
        CancellationToken.ThrowIfCancellationRequested();
        using var scope = Delo.Abstractions.DI.StaticServiceProvider.ServiceProvider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<Delo.Platform.Storage.Model.IDataContext>();
        context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        Task.WhenAny(ValidateAsync(context, scope)).Result.Wait(CancellationToken);
        CancellationToken.ThrowIfCancellationRequested();
    }
    public virtual Task ValidateAsync(Delo.Platform.Storage.Model.IDataContext context, IServiceScope scope)
    {
        return Task.CompletedTask;
    }
    public virtual Task FillAsync(string method, Delo.Platform.Storage.Model.IDataContext dc, IServiceScope scope)
    {
        return Task.CompletedTask;
    }
    public virtual void MakeDrillAnswer(string token)
    {
    }

    public virtual Task Render(Delo.Abstractions.Http.IPumpWriter rw)
    {
        // The writer is set before ExecuteAsync so template output goes straight to the response.
        _tw = rw.TextWriter;
        return ExecuteAsync();
    }

    protected virtual void SerializeObjectToJson(object obj, Stream stream = null)
    {
        // With neither a file path nor a stream there is nothing to write to, so this does
        // nothing.
        if (string.IsNullOrEmpty(SrchParams.FilePath) && stream == null)
            return;

        var output = stream;
        try
        {
            // A file created here overwrites any existing one and is disposed in finally; a
            // caller's stream is left open.
            if (output == null)
                output = new FileStream(SrchParams.FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            // Relaxed escaping keeps non-ASCII text such as Cyrillic unescaped in the output.
            using var writer = new Utf8JsonWriter(output, new JsonWriterOptions
            {
                Indented = false,
                SkipValidation = false,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            });
            JsonSerializer.Serialize(writer, obj);
            writer.Flush();
        }
        finally
        {
            if (stream == null && output != null)
                output.Dispose();
        }
    }

    protected virtual T DeserializeJsonToObject<T>(Stream stream = null)
    {
        // Returns default(T) when there is no source to read.
        if (string.IsNullOrEmpty(SrchParams.FilePath) && stream == null)
            return default(T);
        var input = stream;
        try
        {
            if (input == null)
                input = new FileStream(SrchParams.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var memoryStream = new MemoryStream();
            // The whole input is buffered because Utf8JsonReader parses a contiguous byte span.
            input.CopyTo(memoryStream);
            var reader = new Utf8JsonReader(memoryStream.ToArray());
            return JsonSerializer.Deserialize<T>(ref reader);
        }
        finally
        {
            if (stream == null && input != null)
                input.Dispose();
        }
    }

    protected bool IsDeserializationFromFile()
        => !string.IsNullOrEmpty(SrchParams.FilePath);

    /// <summary>
    /// Criterion definition with no preset value; AutoReg skips these.
    /// </summary>
    public static Uod Uod(string criteryName, string formLabel, string uod, string uodProps) =>
        new()
        {
            CRITERY_NAME = criteryName,
            FORM_LABEL = formLabel,
            UOD = uod,
            UOD_PROP = uodProps
        };

    /// <summary>
    /// Creates a UodWithVal, whose VALUE and DISP_VALUE AutoReg copies into the registered request.
    /// </summary>
    public static Uod Uod(string criteryName, string formLabel, string uod, string uodProps,
                            string value, string disp_value)
                        => new UodWithVal()
                        {
                            CRITERY_NAME = criteryName,
                            FORM_LABEL = formLabel,
                            UOD = uod,
                            UOD_PROP = uodProps,
                            VALUE = value,
                            DISP_VALUE = disp_value
                        };
    /// <summary>
    /// Takes the first criterion whose name matches exactly, case included.
    /// </summary>
    public string GetCritValue(string name) =>
        SrchParams.SrchRequest.SRCH_REQ_DESC_List.FirstOrDefault(rd => rd.CRITERY_NAME == name).VALUE;

    protected void AutoReg(string repName, long srchGroup = 1)
    {
        // C# prefers the (string, long, long) overload, which needs no default arguments, so this
        // registers version 1 without extensions.
        AutoReg(repName, srchGroup, 1L);
    }
    protected void AutoReg(string repName, long srchGroup, long version = 1, string extensionParams = null, bool disable_page = false)
    {
        var memoryStore = Delo.Abstractions.DI.StaticServiceProvider.GetService<Delo.Srch.Mount.SrchMemoryStore>();
        // srchGroup 2, version 3 and extensions "a" give "srch_group(2)ver(3)extensions(a)";
        // disable_page then appends "disable_page(true)".
        var par = !String.IsNullOrEmpty(extensionParams)?
            $"srch_group({srchGroup})ver({version})extensions({extensionParams})": 
            $"srch_group({srchGroup})ver({version})";
        if (disable_page)
            par += "disable_page(true)";

        // The runtime type's full name identifies this report class as the search kind and base
        // control.
        var request = new SRCH_REQUEST_Entity
        {
            SRCH_KIND_NAME = GetType().FullName,
            BASE_CONTROL = GetType().FullName,
            PERSONAL = 0,
            REQUEST_NAME = repName,
            UTILITY_KIND = 1,
            PARAMS = par
        };
        if (this is ICriteriesForm c)
        {
            // Only criteria created as UodWithVal carry preset values into the request.
            foreach (var u in c.GetUods().OfType<UodWithVal>())
                request.SRCH_REQ_DESC_List.Add(new SRCH_REQ_DESC_Entity
                {
                    CRITERY_NAME = u.CRITERY_NAME,
                    VALUE = u.VALUE,
                    DISP_VALUE = u.DISP_VALUE
                });
        }
        memoryStore.RememberSrchRequest(request);
    }

    protected void AutoReg(string repName, long srchGroup, string extensionParams)
    {
        var memoryStore = Delo.Abstractions.DI.StaticServiceProvider.GetService<Delo.Srch.Mount.SrchMemoryStore>();
        var request = new SRCH_REQUEST_Entity
        {
            SRCH_KIND_NAME = GetType().FullName,
            BASE_CONTROL = GetType().FullName,
            PERSONAL = 0,
            REQUEST_NAME = repName,
            UTILITY_KIND = 1,
            PARAMS = $"srch_group({srchGroup})ver(1)extensions({extensionParams})"
        };
        if (this is ICriteriesForm c)
        {
            foreach (var u in c.GetUods().OfType<UodWithVal>())
                request.SRCH_REQ_DESC_List.Add(new SRCH_REQ_DESC_Entity
                {
                    CRITERY_NAME = u.CRITERY_NAME,
                    VALUE = u.VALUE,
                    DISP_VALUE = u.DISP_VALUE
                });
        }
        memoryStore.RememberSrchRequest(request);
    }


    protected void AutoReg(string repName, long srchGroup, long version)
    {
        var memoryStore = Delo.Abstractions.DI.StaticServiceProvider.GetService<Delo.Srch.Mount.SrchMemoryStore>();
        var request = new SRCH_REQUEST_Entity
        {
            SRCH_KIND_NAME = GetType().FullName,
            BASE_CONTROL = GetType().FullName,
            PERSONAL = 0,
            REQUEST_NAME = repName,
            UTILITY_KIND = 1,
            PARAMS = $"srch_group({srchGroup})ver({version})"
        };
        if (this is ICriteriesForm c)
        {
            foreach (var u in c.GetUods().OfType<UodWithVal>())
                request.SRCH_REQ_DESC_List.Add(new SRCH_REQ_DESC_Entity
                {
                    CRITERY_NAME = u.CRITERY_NAME,
                    VALUE = u.VALUE,
                    DISP_VALUE = u.DISP_VALUE
                });
        }
        memoryStore.RememberSrchRequest(request);
    }
}
