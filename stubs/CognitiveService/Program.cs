// Stand-in for the cognitive services, which can't be had here: starts it from the command line.
using System;
using System.Threading;

namespace CognitiveService
{
    /// <summary>
    /// Runs the stand-in until Ctrl+C.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: CognitiveService &lt;port&gt;.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CognitiveService <port>");
                return 2;
            }

            using (Service s_Service = Service.Start(int.Parse(args[0]), Console.Out))
            using (ManualResetEventSlim mre_Stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    mre_Stop.Set();
                };
                Console.WriteLine("CognitiveService at {0} (BRAVATEC_COGNITIVE_URL)", s_Service.Address);
                mre_Stop.Wait();
            }

            return 0;
        }
    }
}
