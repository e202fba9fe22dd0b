namespace telsaVan.Entity
{
    /// <summary>
    /// Przypisanie użytkownika do raportu (tb_mob_reportuser)
    /// </summary>
    public class ClE_ReportUser
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ReportId { get; set; }
        public string UserName { get; set; }
    }
}
