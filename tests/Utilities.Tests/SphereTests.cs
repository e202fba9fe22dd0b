/*
 * Connects Cl_Sphere to an ERP session and checks that AddDocument maps each E_DocumentType,
 * optionally with a subtype, to a document kind. It throws ArgumentException for combinations it
 * does not map.
 */
using System;
using elmeTia.SystemInterfaces.Document;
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

                SuDokument lcd_Receipt = lcs_Sphere.AddDocument(E_DocumentType.BoSN);
                // Saving assigns NumerPelny, which the assertions below read.
                lcd_Receipt.Zapisz();
                SuDokument lcd_Invoice = lcs_Sphere.AddDocument(E_DocumentType.SI, E_DocumentSubtype.FSzk);
                lcd_Invoice.Zapisz();

                // A saved document's full number begins with the symbol of the kind that was added.
                Assert.Equal("PAi", ((string)lcd_Receipt.NumerPelny).Split(' ')[0]);
                Assert.Equal("FSzk", ((string)lcd_Invoice.NumerPelny).Split(' ')[0]);
                // SI with the subtype FSzal, and PI with no subtype, are not mapped.
                Assert.Throws<ArgumentException>(() => lcs_Sphere.AddDocument(E_DocumentType.SI, E_DocumentSubtype.FSzal));
                Assert.Throws<ArgumentException>(() => lcs_Sphere.AddDocument(E_DocumentType.PI));
            }
        }
    }
}
