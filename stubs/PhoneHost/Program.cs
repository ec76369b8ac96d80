// Stand-in for the phone, as a console program: prints the app's screen and reads one user action per line.
using System;
using System.IO;

namespace PhoneHost
{
    /// <summary>
    /// Parses the options, then passes each non-blank input line to Phone.Run and prints the
    /// answer; a null answer ends the loop, and a PhoneException prints "! message" without
    /// stopping.
    /// </summary>
    static class Program
    {
        const string Usage = @"usage: PhoneHost [--data <folder>] [--server <url>] [--verbose]
commands: tap <text|#name> | type <field> <text> | keys <text> | enter | pick <picker> <item> | toggle <switch>
          answer <button> | back | sleep | resume | push <json> | wait <text> [seconds] | screen | quit";

        static int Main(string[] args)
        {
            var options = new PhoneOptions();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length: options.DataFolder = Path.GetFullPath(args[++i]); break;
                    case "--server" when i + 1 < args.Length: Environment.SetEnvironmentVariable("BRABEBEX_SERVER", args[++i].TrimEnd('/')); break;
                    case "--verbose": options.Verbose = true; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            using (var phone = new Phone(options))
            {
                Console.WriteLine(phone.Start());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    Console.WriteLine("> " + line.Trim());
                    try
                    {
                        var output = phone.Run(line);
                        if (output == null)
                            break;
                        Console.WriteLine(output);
                    }
                    catch (PhoneException ex)
                    {
                        Console.WriteLine("! " + ex.Message);
                        Console.WriteLine();
                    }
                }
            }
            return 0;
        }
    }
}
