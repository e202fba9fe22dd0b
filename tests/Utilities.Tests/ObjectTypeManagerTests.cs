using System;
using elmeTia.Utilities.ObjectTypeManager;
using elmeTia.Utilities.ObjectTypeManager.Model;
using Xunit;

namespace Utilities.Tests
{
    public class ObjectTypeManagerTests
    {
        [Fact]
        public void The_type_table_is_created_when_missing_and_types_need_it()
        {
            using (var lcd_Database = new Database())
            {
                var lcm_Manager = new Cl_ObjectTypeManager("tb_DocumentType", "dt");

                lcm_Manager.CreateTable();

                Assert.Contains(lcd_Database.AllCalls, c => c.StartsWith("CREATE TABLE tb_DocumentType(dt_Id INT IDENTITY(1,1) NOT NULL, dt_Name varchar(50)"));
                // The stand-in reports no table, so types can be neither added nor read.
                Assert.Throws<ArgumentException>(() => lcm_Manager.CreateObjectType(new Cl_ObjectTypeModel { Name = "Faktura" }));
                Assert.Throws<ArgumentException>(() => lcm_Manager.LoadObjectTypes());
            }

            // Once the table exists, a new type gets the id the database gives the inserted row.
            using (new Database("table", "-- from INFORMATION_SCHEMA.TABLES\ncount:int\n1", "insert", "-- INSERT INTO tb_DocumentType\nId:decimal\n5"))
            {
                Assert.Equal(5, new Cl_ObjectTypeManager("tb_DocumentType", "dt").CreateObjectType(new Cl_ObjectTypeModel { Name = "Faktura" }));
            }
        }
    }
}
