using System;
using elmeTia.SystemInterfaces.Document;
using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.Sphere;
using InsERT;
using Xunit;

namespace Utilities.Tests
{
    public class SphereTests
    {
        [Fact]
        public void A_subiekt_session_adds_the_erp_document_that_matches_the_document_type()
        {
            using (var lcs_Sphere = new Cl_Sphere())
            {
                lcs_Sphere.ConnectSubiekt("Data Source=127.0.0.1;Initial Catalog=Firma;User ID=sa;Password=x;Persist Security Info=True", "Szef", "");
                lcs_Sphere.WarehouseID = 3;

                SuDokument lcd_Receipt = lcs_Sphere.AddDocument(E_DocumentType.BoSN);
                lcd_Receipt.Zapisz();
                SuDokument lcd_Invoice = lcs_Sphere.AddDocument(E_DocumentType.SI, E_DocumentSubtype.FSzk);
                lcd_Invoice.Zapisz();

                Assert.Equal(3, lcs_Sphere.WarehouseID);
                Assert.StartsWith("PAi 1/", (string)lcd_Receipt.NumerPelny);
                Assert.StartsWith("FSzk 1/", (string)lcd_Invoice.NumerPelny);
                Assert.Throws<ArgumentException>(() => lcs_Sphere.AddDocument(E_DocumentType.SI, E_DocumentSubtype.FSzal));
                Assert.Throws<ArgumentException>(() => lcs_Sphere.AddDocument(E_DocumentType.PI));
            }
        }

        [Fact]
        public void A_session_started_from_the_program_properties_needs_the_operator_login()
        {
            Assert.Throws<ArgumentException>(() => new Cl_Sphere(E_SystemType.Subiekt));
        }
    }
}
