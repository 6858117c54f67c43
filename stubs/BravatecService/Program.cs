// Stand-in for the maker's web service, which can't be had here: starts it from the command line.
using System;
using System.IO;
using System.Threading;

namespace BravatecService
{
    /// <summary>
    /// Runs the stand-in service until Ctrl+C.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: BravatecService &lt;port&gt; [data file] [upload folder]; the data file defaults
        /// to sample-data.json beside the program.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BravatecService <port> [data file] [upload folder]");
                return 2;
            }

            string s_DataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample-data.json");
            using (Service s_Service = Service.Start(s_DataFile, int.Parse(args[0]), args.Length > 2 ? args[2] : null, Console.Out))
            using (ManualResetEventSlim mre_Stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    mre_Stop.Set();
                };
                Console.WriteLine("BravatecService at {0} (BRAVATEC_SERVICE_URL), data {1}, uploads {2}", s_Service.Address, s_DataFile, s_Service.UploadFolder);
                mre_Stop.Wait();
            }

            return 0;
        }
    }
}
