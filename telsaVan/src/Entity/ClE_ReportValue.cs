/*
 * Plain data holder for one report summary value; it has no logic, and its six properties default
 * to null or 0.
 */
namespace telsaVan.Entity
{
    /// <summary>
    /// Wartość zestawienia raportu: Key;;Name;;Color;;Order;;Width;;IsNumber
    /// </summary>
    public class ClE_ReportValue
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Order { get; set; }
        public int Width { get; set; }
        public short IsNumber { get; set; }
    }
}
