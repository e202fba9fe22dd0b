namespace elmeTia.Utilities.User.Entity
{
    /// <summary>
    /// A feature that users can be given, row of tb_usr_Feature.
    /// </summary>
    public class ClE_Feature
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A user attribute, row of tb_usr_Attribute.
    /// </summary>
    public class ClE_Attribute
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// One of an attribute's values, row of tb_usr_AttributeValue.
    /// </summary>
    public class ClE_AttributeValue
    {
        public int Id { get; set; }

        public int AttributeId { get; set; }

        public string Value { get; set; }
    }
}
