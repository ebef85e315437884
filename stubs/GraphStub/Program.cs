// Starts the stand-in for the Microsoft Graph service and its sign-in (see GraphServer.cs) on
// 127.0.0.1 until it is stopped.
// Usage: GraphStub.exe --port N [--page-size N] [--user-id ID] [--user-name NAME]
//        [--user-principal UPN] --site HOST/PATH[=LIBRARY,LIBRARY...] [--site ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace GraphStub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = 0, pageSize = 100;
            StubUser user = new StubUser { Id = "user-1", DisplayName = "Site User", PrincipalName = "user@contoso.example" };
            List<string> sites = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--page-size": pageSize = int.Parse(args[i + 1]); break;
                    case "--user-id": user.Id = args[i + 1]; break;
                    case "--user-name": user.DisplayName = args[i + 1]; break;
                    case "--user-principal": user.PrincipalName = args[i + 1]; break;
                    case "--site": sites.Add(args[i + 1]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            if (port == 0 || sites.Count == 0)
            {
                Console.Error.WriteLine("Usage: GraphStub.exe --port N [--page-size N] [--user-id ID] [--user-name NAME] [--user-principal UPN] --site HOST/PATH[=LIBRARY,...] ...");
                Environment.Exit(2);
            }
            GraphServer server = new GraphServer(port, user, pageSize);
            foreach (string site in sites)
            {
                string[] parts = site.Split(new[] { '=' }, 2);
                server.AddSite(parts[0], parts.Length > 1 ? parts[1].Split(',') : new[] { "Documents" });
            }
            server.Start();
            Console.WriteLine("GraphStub listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
