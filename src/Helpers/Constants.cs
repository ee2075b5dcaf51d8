/*
 * Picks an installed OLE DB provider for Access databases and builds connection strings for it.
 * GetFpsicoDbProvider checks the registered providers, preferring ACE 12.0 over Jet 4.0.
 * GetConnectionstring then turns the chosen provider and a connection kind into either the
 * application database's string or a generic template.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Welronia.Fpsico.Helpers
{
    public class Constants
    {
        //Cadenas de conexion
        public const string FpsicoConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;OLE DB Services=-2;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}fpsico.mdb";
        /// <summary>
        /// This string has no file name, and GetConnectionstring returns it with {0} unfilled, so
        /// callers must format in the database path. OLE DB Services=-2 appears only in the
        /// application-database strings and turns off OLE DB resource pooling for those
        /// connections.
        /// </summary>
        public const string GenericConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}";

        //Microsoft Access Database Engine 2016 Redistributable, https://www.microsoft.com/en-us/download/details.aspx?id=54920

        public enum FpsicoDbProviders
        {
            /// <summary>
            /// GetFpsicoDbProvider reports None when neither provider is registered, and
            /// GetConnectionstring answers None with an empty string.
            /// </summary>
            None = 0,
            JetOledb4 = 1,
            AceOleDb12 = 2
        }

        /// <summary>
        /// Lists the registered OLE DB providers and looks for the ACE 12.0 name in any
        /// SOURCES_NAME column and its class id in any SOURCES_CLSID column. Both must be found,
        /// though the flags are set across all rows, not within one row.
        /// </summary>
        static bool AceOleDb12Present()
        {
            OleDbEnumerator enumerator = new OleDbEnumerator();
            DataTable providers = enumerator.GetElements();
            bool isNameSourceFound = false;
            bool isCLSIDSourceFound = false;

            foreach (DataRow row in providers.Rows)
            {
                foreach (DataColumn column in providers.Columns)
                {
                    if (column.ColumnName.Contains("SOURCES_NAME"))
                    {
                        if (row[column].ToString().Contains("Microsoft.ACE.OLEDB.12.0"))
                        {
                            isNameSourceFound = true;
                        }
                    }
                    if (column.ColumnName.Contains("SOURCES_CLSID"))
                    {
                        if (row[column].ToString().Contains("{3BE786A0-0366-4F5C-9434-25CF162E475E}"))
                        {
                            isCLSIDSourceFound = true;
                        }
                    }

                }
            }

            if (isNameSourceFound && isCLSIDSourceFound)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs the same test as AceOleDb12Present, for the Jet 4.0 provider's name and class
        /// id.
        /// </summary>
        static bool JetOledb4Present()
        {
            OleDbEnumerator enumerator = new OleDbEnumerator();
            DataTable providers = enumerator.GetElements();
            bool isNameSourceFound = false;
            bool isCLSIDSourceFound = false;

            foreach (DataRow row in providers.Rows)
            {
                foreach (DataColumn column in providers.Columns)
                {
                    if (column.ColumnName.Contains("SOURCES_NAME"))
                    {
                        if (row[column].ToString().Contains("Microsoft.Jet.OLEDB.4.0"))
                        {
                            isNameSourceFound = true;
                        }
                    }
                    if (column.ColumnName.Contains("SOURCES_CLSID"))
                    {
                        if (row[column].ToString().Contains("{dee35070-506b-11cf-b1aa-00aa00b8de95}"))
                        {
                            isCLSIDSourceFound = true;
                        }
                    }

                }
            }

            if (isNameSourceFound && isCLSIDSourceFound)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ACE is checked first, so it wins on a machine with both providers; each check enumerates
        /// the providers again.
        /// </summary>
        public static FpsicoDbProviders GetFpsicoDbProvider()
        {
            if (AceOleDb12Present()) { return FpsicoDbProviders.AceOleDb12;  }
            if (JetOledb4Present()) { return FpsicoDbProviders.JetOledb4; }
  
            return FpsicoDbProviders.None;
        }

        /// <summary>
        /// For "FPSICO", the base directory plus a backslash fills {0}, so the string points at
        /// fpsico.mdb in the application folder; "Generic" is returned unformatted. Any other
        /// cnType, or the provider None, gives an empty string.
        /// </summary>
        public static string GetConnectionstring(FpsicoDbProviders curProvider, string cnType)
        {
            if (curProvider == FpsicoDbProviders.JetOledb4)
            {
                if (cnType == "FPSICO")
                {
                    return string.Format(FpsicoConnectionString, AppDomain.CurrentDomain.BaseDirectory + "\\");
                }
                else if (cnType == "Generic")
                {
                    return GenericConnectionString;
                }
            }
            else if (curProvider == FpsicoDbProviders.AceOleDb12)
            {
                if (cnType == "FPSICO")
                {
                    return string.Format(ACE12FpsicoConnectionString, AppDomain.CurrentDomain.BaseDirectory + "\\");
                }
                else if (cnType == "Generic")
                {
                    return ACE12GenericConnectionString;
                }
            }
            return "";
        }

        /// <summary>
        /// These are the ACE 12.0 forms of the two strings, which GetConnectionstring returns when
        /// that provider is chosen.
        /// </summary>
        public const string ACE12FpsicoConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;OLE DB Services=-2;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}fpsico.mdb";
        public const string ACE12GenericConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={0}";

    }
}
