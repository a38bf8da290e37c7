// The phone: starts the app's launcher activity and reads commands, one a line, from stdin.
using System;
using System.IO;

namespace CalraRen.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var output = Console.Out;
            Console.SetOut(Console.Error);
            var echo = Console.IsInputRedirected;
            using (var phone = new Phone(args.Length > 0 ? args[0] : Phone.DefaultApp))
            {
                output.WriteLine(phone.Start());
                string line;
                while (!phone.Closed && (line = Console.In.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                    {
                        continue;
                    }
                    if (echo)
                    {
                        output.WriteLine("> " + line);
                    }
                    var text = phone.Run(line);
                    if (!string.IsNullOrEmpty(text))
                    {
                        output.WriteLine(text);
                    }
                    output.Flush();
                }
            }
            return 0;
        }
    }
}
