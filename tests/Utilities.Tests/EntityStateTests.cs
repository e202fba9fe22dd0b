/*
 * Checks that Cl_EntityStateManager's SaveState and RestoreState put a document back to its saved
 * values, reusing the existing objects where they remain. The test changes a scalar property, a
 * nested object, a list element and the list's membership. It then checks that a restore uses up
 * the saved state, and that a list replaced after the save gets the saved contents back.
 */
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.EntityStateManager;
using elmeTia.Utilities.EntityStateManager.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class EntityStateTests
    {
        public class Line
        {
            public string Name { get; set; }
        }

        public class Document
        {
            public int Number { get; set; }
            public Line Header { get; set; }
            public List<Line> Lines { get; set; }
        }

        [Fact]
        public void Restoring_a_saved_state_undoes_value_nested_and_collection_changes_in_place()
        {
            var lcl_Kept = new Line { Name = "a" };
            var lcl_Removed = new Line { Name = "b" };
            var lcl_Header = new Line { Name = "h" };
            var lcd_Document = new Document { Number = 1, Header = lcl_Header, Lines = new List<Line> { lcl_Kept, lcl_Removed } };
            var lcm_Manager = new Cl_EntityStateManager();

            lcm_Manager.SaveState(lcd_Document);
            lcd_Document.Number = 2;
            lcl_Header.Name = "changed";
            lcl_Kept.Name = "changed";
            lcd_Document.Lines.Remove(lcl_Removed);
            lcd_Document.Lines.Add(new Line { Name = "added" });
            // Keeps the list reference so the test can prove the restore refilled this list rather
            // than assigning a new one.
            List<Line> lcl_Lines = lcd_Document.Lines;

            lcm_Manager.RestoreState(lcd_Document);

            Assert.Equal(1, lcd_Document.Number);
            Assert.Equal("h", lcd_Document.Header.Name);
            Assert.Same(lcl_Lines, lcd_Document.Lines);
            Assert.Equal(new[] { "a", "b" }, lcd_Document.Lines.Select(l => l.Name).ToArray());
            // The element keeps its identity while its Name goes back from "changed" to "a".
            Assert.Same(lcl_Kept, lcd_Document.Lines[0]);

            // The saved state is used up by the restore.
            Assert.Throws<Cl_ItemStateNotSavedException>(() => lcm_Manager.RestoreState(lcd_Document));

            // A collection the property got after the save gives way to the saved one.
            lcm_Manager.SaveState(lcd_Document);
            // A new list instance replaces the saved one. After the restore, the property again
            // holds "a" and "b".
            lcd_Document.Lines = new List<Line> { new Line { Name = "new" } };
            lcm_Manager.RestoreState(lcd_Document);
            Assert.Equal(new[] { "a", "b" }, lcd_Document.Lines.Select(l => l.Name).ToArray());
        }
    }
}
