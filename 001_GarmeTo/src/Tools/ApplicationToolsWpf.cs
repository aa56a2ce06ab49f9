/*
 * Lists the resource keys inside the entry assembly's compiled "<AssemblyName>.g.resources"
 * bundle.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using AlbeLix.Tools.Application;

namespace GarmeTo.Tools
{
    public class ApplicationToolsWpf : ApplicationTools
    {

        public static string[] GetResourceNames(string differentProject = null)
        {
            Assembly asm = Assembly.GetEntryAssembly();
            string resourceName = asm.GetName().Name + ".g.resources";
            // A missing resource yields a null stream, which ResourceReader rejects with an
            // exception.
            using (var stream = asm.GetManifestResourceStream(resourceName))
            using (var reader = new ResourceReader(stream))
            {
                // Keys come back in the reader's enumeration order.
                return (from entry in reader.Cast<DictionaryEntry>() select (string)entry.Key).ToArray();
            }
        }
    }
}
