namespace telsaVan.Entity
{
    /// <summary>
    /// Użytkownik pracujący na magazynie a przenoszący tanswery
    /// </summary>
    public class ClE_User
    {
        /// <summary>
        /// Id użytkownika
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Nazwa użytkownika
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Device id w sales connect
        /// </summary>
        public string DeviceId { get; set; }
    }
}
