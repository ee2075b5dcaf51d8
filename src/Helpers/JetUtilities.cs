/*
 * Creates and compacts Jet 4.0 (.mdb) files in the application base directory. The Jet engine is
 * reached through late-bound COM objects, ADOX.Catalog to create a file and JRO.JetEngine to
 * compact one, and OleDb runs the setup SQL. Both methods build the full path by appending
 * fileName directly to AppDomain.CurrentDomain.BaseDirectory, so fileName is relative to that
 * directory. The two methods are independent and share no state.
 */
using System;
using System.Data.OleDb;
using System.IO;

namespace Welronia.Fpsico.Helpers
{
    public class JetUtilities
    {
        /// <summary>
        /// {0} takes the full file path. The trailing semicolon lets callers append more keywords
        /// directly, as CreateJetDatabase does with the engine type.
        /// </summary>
        public const string AccessOleDbConnectionStringFormat =
            "Data Source={0};" +
            "Provider=Microsoft.Jet.OLEDB.4.0;";

        /// <summary>
        /// Compacts the file by writing a compacted copy under a random name in the same folder and
        /// then replacing the original with it. On any failure it shows the message in a box and
        /// rethrows, so the only value it can return is true.
        /// </summary>
        public static bool CompactJetDatabase(string fileName)
        {
            try
            {
                //get current path  

                string appPath = AppDomain.CurrentDomain.BaseDirectory + fileName;
                //get temporary database path  
                string compactedPath = Path.Combine(Path.GetDirectoryName(appPath), Guid.NewGuid().ToString("N") + ".mdb");
                //compact old mdb into new mdb  

                object objJRO = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));

                var sourceConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}; Persist Security Info=False", appPath);
                // Engine Type=5 selects the Jet 4.0 file format for the compacted copy.
                var compactedConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}; Jet OLEDB:Engine Type=5", compactedPath);
                object[] parameters = { sourceConnectionString, compactedConnectionString };

                // The JRO object is created late-bound from its ProgID, so CompactDatabase has to
                // be invoked by reflection with both connection strings as arguments.
                objJRO.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, objJRO, parameters);
                //copy new mdb to old mdb,  
                File.Delete(appPath);
                // The original is deleted before the copy. If the copy throws, the compacted file
                // is the only one left, and the catch below leaves it where it is.
                File.Copy(compactedPath, appPath, true);
                File.Delete(compactedPath);
                //release resource  
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objJRO);

                return true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(String.Format("Error: {0} ", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Creates the Jet 4.0 database fileName in the application base directory when it is
        /// missing, and runs into it, one statement at a time, the SQL scripts named relative to
        /// the same directory.
        /// </summary>
        public static void CreateJetDatabase(string fileName, params string[] scriptNames)
        {
            string appPath = AppDomain.CurrentDomain.BaseDirectory + fileName;
            // An existing file is left untouched and no script runs, so only the first call for a
            // given file does any work.
            if (File.Exists(appPath))
            {
                return;
            }

            string connectionString = string.Format(AccessOleDbConnectionStringFormat, appPath);
            object objCatalog = Activator.CreateInstance(Type.GetTypeFromProgID("ADOX.Catalog"));
            // Catalog.Create makes the empty Jet 4.0 file and returns an ADO connection to it.
            // That connection is closed and the catalog released before the file is reopened
            // through OleDb.
            object objConnection = objCatalog.GetType().InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, objCatalog, new object[] { connectionString + "Jet OLEDB:Engine Type=5;" });
            objConnection.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, objConnection, null);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(objCatalog);

            using (var connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                foreach (string scriptName in scriptNames)
                {
                    // Each script is split on every ';', so scripts may use ';' only as a
                    // statement terminator. Blank pieces, such as the one after a final ';', are
                    // skipped. Statements run in file order, and the scripts run in the order
                    // given.
                    foreach (string statement in File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + scriptName).Split(';'))
                    {
                        if (!string.IsNullOrWhiteSpace(statement))
                        {
                            using (var command = new OleDbCommand(statement, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }
    }
}
