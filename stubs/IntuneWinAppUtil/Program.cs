// A stand-in for IntuneWinAppUtil.exe (Microsoft Win32 Content Prep Tool), used when building off
// Windows: packs the source folder into <setup name>.intunewin (a zip) in the output folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace IntuneWinAppUtil
{
    class Program
    {
        /// <summary>
        /// Options (any case): -c source folder, -s setup file (in the source folder), -o output
        /// folder, -q quiet (nothing is asked anyway), -v version. Messages go to stdout; a
        /// failure exits with 1.
        /// </summary>
        static int Main(string[] args)
        {
            string source = null, setup = null, output = null;
            for (int i = 0; i < args.Length; i++)
            {
                string option = args[i].ToLowerInvariant();
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (option == "-v")
                {
                    Console.WriteLine(Assembly.GetExecutingAssembly().GetName().Version);
                    return 0;
                }
                if (option == "-c") { source = value; i++; }
                else if (option == "-s") { setup = value; i++; }
                else if (option == "-o") { output = value; i++; }
                else if (option != "-q") return Fail("unknown option " + args[i]);
            }
            if (source == null || setup == null || output == null)
                return Fail("usage: IntuneWinAppUtil -c <source folder> -s <setup file> -o <output folder> [-q]");
            if (!File.Exists(Path.Combine(source, setup)))
                return Fail("setup file '" + setup + "' does not exist in '" + source + "'");
            try
            {
                Directory.CreateDirectory(output);
                string target = Path.Combine(output, Path.GetFileNameWithoutExtension(setup) + ".intunewin");
                Console.WriteLine("INFO Compressing the source folder '" + source + "' to '" + target + "'");
                File.Delete(target);
                ZipFile.CreateFromDirectory(source, target);
                Console.WriteLine("INFO File '" + target + "' has been generated successfully");
                return 0;
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        static int Fail(string message)
        {
            Console.WriteLine("ERROR " + message);
            return 1;
        }
    }
}
