/*
 * Data holder for a cash register: its symbol, name, main flag, currency symbol and multi-currency
 * flag.
 */
namespace eltaVio.Entity
{
    public class ClE_CashRegister
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public bool Main { get; set; }
        public string CurrencySymbol { get; set; }
        public bool MultiCurrency { get; set; }
    }
}
