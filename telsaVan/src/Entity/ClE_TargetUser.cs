namespace telsaVan.Entity
{
    /// <summary>
    /// Przypisanie użytkownika do celu sprzedażowego (tb_mob_TargetUser)
    /// </summary>
    public class ClE_TargetUser
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TargetId { get; set; }
    }
}
