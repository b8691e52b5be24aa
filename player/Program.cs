using System;
using System.Linq;

namespace MireVio.Player
{
    /// <summary>
    /// The start: `dotnet run --project player` opens the viewer's 2D window, which launches the
    /// display window; `-- legacy` opens the earlier viewer's two windows. Commands come on
    /// standard input, one a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Viewer.Start(args.Contains("legacy"));
            Viewer.Run(Console.In, Console.Out);
            Viewer.Stop();
            return 0;
        }
    }
}
