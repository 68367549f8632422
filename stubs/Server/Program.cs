// Stands in for the app's cloud service: `dotnet run --project stubs/Server -- <port> [booksFolder]`
// starts CloudServer on http://127.0.0.1:<port>/ and runs until killed.
namespace CloudServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        string books = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "books");
        using var server = CloudServer.Start(port, books);
        Console.WriteLine("listening on " + server.BaseUrl + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}
