// Stand-in for the client program bin/ExpressTelegramCore.exe, which is not this project's and is not rebuilt here.
using System;
using System.IO;

/// <summary>
/// Notes in the -workdir folder's client.log that it was started and with which arguments, so a
/// launcher's start can be seen. A write that fails gives a nonzero exit, as a crashing client would.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        int workdir = Array.IndexOf(args, "-workdir");
        if (workdir < 0 || workdir + 1 >= args.Length) return 2;
        try
        {
            File.AppendAllText(Path.Combine(args[workdir + 1], "client.log"),
                "ExpressTelegramCore started: " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
            Console.Error.WriteLine(exception.Message);
            return 1;
        }
    }
}
