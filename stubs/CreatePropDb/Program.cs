// Stand-in for the property database tool: CreatePropDb.exe -i ZIP adds an entry model.sdb, which
// lists the zip's other entries, unless the zip holds one already.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace CreatePropDb
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "-i" || !File.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: CreatePropDb.exe -i ZIP");
                return 1;
            }
            using (var zip = ZipFile.Open(args[1], ZipArchiveMode.Update))
            {
                if (zip.Entries.All(e => e.Name != "model.sdb"))
                {
                    var names = zip.Entries.Select(e => e.FullName).ToList();
                    using (var writer = new StreamWriter(zip.CreateEntry("model.sdb").Open()))
                    {
                        names.ForEach(writer.WriteLine);
                    }
                }
            }
            Console.WriteLine("model.sdb: " + args[1]);
            return 0;
        }
    }
}
