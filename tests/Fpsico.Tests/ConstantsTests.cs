/*
 * Checks that Constants.GetConnectionstring builds the OLE DB string for the provider passed. For
 * the FPSICO database it points at fpsico.mdb in the program's base directory, for Generic it
 * leaves a {0} placeholder as the data source, and with no detected provider it gives an empty
 * string.
 */
using System;
using Welronia.Fpsico.Helpers;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    public class ConstantsTests
    {
        [Fact]
        public void ConnectionStringsFollowTheDetectedProvider()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Assert.Equal($@"Provider=Microsoft.Jet.OLEDB.4.0;OLE DB Services=-2;Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Data source={baseDirectory}\fpsico.mdb",
                Constants.GetConnectionstring(Constants.FpsicoDbProviders.JetOledb4, "FPSICO"));
            Assert.StartsWith("Provider=Microsoft.ACE.OLEDB.12.0;OLE DB Services=-2;", Constants.GetConnectionstring(Constants.FpsicoDbProviders.AceOleDb12, "FPSICO"));
            Assert.EndsWith("Data source={0}", Constants.GetConnectionstring(Constants.FpsicoDbProviders.AceOleDb12, "Generic"));
            Assert.Equal("", Constants.GetConnectionstring(Constants.FpsicoDbProviders.None, "FPSICO"));
        }
    }
}
