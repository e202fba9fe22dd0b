namespace CustomPrices.Entity
{
    /// <summary>
    /// Entity class used to represent Warehouse
    /// </summary>
    public class ClE_Warehouse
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
            // This links the warehouse row to the Id of a ClE_CustomPrice.
            get;
            set;
        }

		/// <summary>
		/// WarehouseId
		/// </summary>
		public int WarehouseId
		{
			get;
			set;
		}

    }
}
