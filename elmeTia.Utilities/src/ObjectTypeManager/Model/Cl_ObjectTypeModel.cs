/*
 * Holds one object type row; an Id of 0 marks a type whose id the database should assign.
 */
namespace elmeTia.Utilities.ObjectTypeManager.Model
{
    public class Cl_ObjectTypeModel
    {
        public Cl_ObjectTypeModel()
        {
            Id = 0;
            Name = "";
            Description = "";
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
