/*
 * Helpers that build a request from name/value pairs, whose names must be distinct, and render an
 * answer into memory as UTF-8 text.
 */
using System.Text;
using Briraria.Delo.Abstractions.Http;

namespace Briraria.Delo.Srch.Tests;

public static class Answers
{
    public static SrchReqParams Request(params (string Name, string Value)[] values)
        => new() { Params = values.ToDictionary(v => v.Name, v => v.Value) };

    public static string Text(this IResult answer)
    {
        var output = new MemoryStream();
        answer.Render(new PumpWriter(output)).Wait();
        return Encoding.UTF8.GetString(output.ToArray());
    }
}
