// Stand-in for the VGamepad PC server (written for this project): `dotnet run -- PASSWORD`; each line typed is sent to the phone(s).
using System;

namespace VGamepadServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || string.IsNullOrEmpty(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/VGamepadServer -- PASSWORD");
                return 1;
            }
            string password = args[0];
            var server = new GamepadServer(password);
            server.Start();
            Console.Out.WriteLine("# listening on 127.0.0.1:5000 (password " + password + ")");
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                server.Send(line);
            }
            server.Stop();
            return 0;
        }
    }
}
