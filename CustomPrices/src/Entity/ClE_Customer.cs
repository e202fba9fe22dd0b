namespace CustomPrices.Entity
{
    /// <summary>
    /// Entity class used to represent Customer
    /// </summary>
    public class ClE_Customer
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
        /// CustomPriceId
        /// </summary>
        public int CustomPriceId
        {
            // This links the customer row to the Id of a ClE_CustomPrice.
            get;
            set;
        }

		/// <summary>
		/// CustomerId
		/// </summary>
		public int CustomerId
		{
			get;
			set;
		}

    }
}
