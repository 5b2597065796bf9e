// The host's part: one request from the command line, `<processor> <method> [name=value ...]`.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <processor> <method> [name=value ...]");
    return 2;
}
Console.Error.WriteLine("The search dispatch is not built yet (issue 4).");
return 1;
