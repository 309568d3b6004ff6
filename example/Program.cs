using System;
using System.Text;
using System.Windows.Forms;

namespace SyteTro.VantageBridge.Example
{
    /// <summary>
    /// Does what a host program does: opens the dialog to add a stream, prints the item it hands
    /// back, then opens it again in edit mode on that item and prints the result.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            string folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;

            StreamItem added = Open(new AddDataSourceDialog(folder), "Add");
            if (added != null)
            {
                Open(new AddDataSourceDialog(folder, added), "Edit");
            }
        }

        private static StreamItem Open(AddDataSourceDialog dialog, string heading)
        {
            using (dialog)
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine(heading + " dialog cancelled.");
                    return null;
                }
                Console.WriteLine(heading + " dialog confirmed, ResultStream:");
                foreach (var property in typeof(StreamItem).GetProperties())
                {
                    Console.WriteLine("  {0} = {1}", property.Name, property.GetValue(dialog.ResultStream));
                }
                return dialog.ResultStream;
            }
        }
    }
}
