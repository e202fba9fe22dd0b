namespace CustomPrices.Entity
{
    /// <summary>
    /// Entity class used to represent PricesPriority
    /// </summary>
    public class ClE_Priority
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// ObjectType
        /// </summary>
        public int ObjectType
        {
            // ObjectType and ObjectBindedType are plain integers, with no enum to limit their
            // values.
            get;
            set;
        }

        /// <summary>
        /// ObjectBindedType
        /// </summary>
        public int ObjectBindedType
        {
            get;
            set;
        }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority
        {
            // Priority value for this pairing of object types.
            get;
            set;
        }

    }
}
