using System;

namespace CustomPrices.Entity
{
	/// <summary>
	/// Entity class used to represent CustomPrice
	/// </summary>
	public class ClE_CustomPrice
	{
		/// <summary>
		/// Id
		/// </summary>
		public int Id
		{
			// Identifier of the custom price rule; the linked customer, product and warehouse rows
			// refer to it through CustomPriceId.
			get;
			set;
		}

		/// <summary>
		/// Type
		/// </summary>
		public int Type
		{
			get;
			set;
		}

		/// <summary>
		/// ProductType
		/// </summary>
		public int ProductType
		{
			get;
			set;
		}

		/// <summary>
		/// ProductCategoryId
		/// </summary>
		public int ProductCategoryId
		{
			get;
			set;
		}

		/// <summary>
		/// CustomerType
		/// </summary>
		public int CustomerType
		{
			get;
			set;
		}

		/// <summary>
		/// CustomerCategoryId
		/// </summary>
		public int CustomerCategoryId
		{
			get;
			set;
		}

		/// <summary>
		/// PeriodType
		/// </summary>
		public int PeriodType
		{
			get;
			set;
		}

		/// <summary>
		/// DateFrom
		/// </summary>
		public DateTime DateFrom
		{
			get;
			set;
		}

		/// <summary>
		/// DateTo
		/// </summary>
		public DateTime DateTo
		{
			get;
			set;
		}

		/// <summary>
		/// Days
		/// </summary>
		public string Days
		{
			// Days is kept as a string, not a number or a date.
			get;
			set;
		}

		/// <summary>
		/// HourFrom
		/// </summary>
		public DateTime HourFrom
		{
			// HourFrom and HourTo are held as DateTime values, not as time spans.
			get;
			set;
		}

		/// <summary>
		/// HourTo
		/// </summary>
		public DateTime HourTo
		{
			get;
			set;
		}

		/// <summary>
		/// WarehouseType
		/// </summary>
		public int WarehouseType
		{
			get;
			set;
		}

		/// <summary>
		/// PriceLevel
		/// </summary>
		public int PriceLevel
		{
			get;
			set;
		}

		/// <summary>
		/// Value
		/// </summary>
		public decimal Value
		{
			get;
			set;
		}

		/// <summary>
		/// Timestamp
		/// </summary>
		public DateTime Timestamp
		{
			get;
			set;
		}

		/// <summary>
		/// Active
		/// </summary>
		public byte Active
		{
			// Active is stored as a byte, not a bool.
			get;
			set;
		}

	}
}
