namespace CustomPrices.Entity
{
    /// <summary>
    /// Entity class used to represent Product
    /// </summary>
    public class ClE_Product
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
            // This links the product row to the Id of a ClE_CustomPrice.
            get;
            set;
        }

		/// <summary>
		/// ProductId
		/// </summary>
		public int ProductId
		{
			get;
			set;
		}

    }
}
