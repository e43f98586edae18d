// The start: builds the scene, runs its frames in real time and takes commands from standard input,
// one a line. At the end of the input the game runs on until stopped.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace Play
{
    public static class Program
    {
        /// <summary>
        /// Arguments are read in order; a flag that takes a value consumes the next argument, and
        /// any unknown argument prints the usage and exits with code 2 before the scene is built.
        /// </summary>
        public static int Main(string[] args)
        {
            SceneOptions options = new SceneOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prefs": options.PrefsFile = args[++i]; break;
                    case "--server": options.ServerUrl = args[++i]; break;
                    case "--timescale": options.TimeScale = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--demo": options.Demo = true; break;
                    case "--screen":
                        // Splits on both x and @, so "1080x1920@420" gives width 1080, height 1920
                        // and 420 dpi.
                        string[] size = args[++i].Split('x', '@');
                        options.ScreenWidth = int.Parse(size[0]);
                        options.ScreenHeight = int.Parse(size[1]);
                        options.ScreenDpi = float.Parse(size[2], CultureInfo.InvariantCulture);
                        break;
                    default:
                        Console.Error.WriteLine("usage: play [--prefs FILE] [--server URL] [--timescale N] [--demo] [--screen WIDTHxHEIGHT@DPI]");
                        return 2;
                }
            }

            BlockingCollection<string> lines = new BlockingCollection<string>();
            // Standard input is read on its own thread so the frame loop never blocks waiting for
            // a line; at end of input the thread ends and frames keep running.
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            });
            // A background thread does not keep the process alive once Main returns.
            reader.IsBackground = true;
            reader.Start();

            Driver driver = new Driver(SceneBuilder.Build(options));
            driver.RealTime = true;
            while (!driver.Quitted)
            {
                string command;
                // At most one command is taken a pass; when none is waiting, one paced frame runs,
                // so the game keeps going between commands.
                if (lines.TryTake(out command))
                {
                    driver.Execute(command);
                }
                else
                {
                    driver.Frame();
                }
            }
            return 0;
        }
    }
}
