namespace telsaVan.Entity
{
    /// <summary>
    /// Klasa z kategorriami dokumentów
    /// </summary>
    public class ClE_DocCategories
    {
        /// <summary>
        /// Wewnętrzny 
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Faktura
        /// </summary>
        public int Invoice { get; set; }
        /// <summary>
        /// Paragon
        /// </summary>
        public int Reicept { get; set; }
        /// <summary>
        /// Paragon imienny
        /// </summary>
        public int NamedReicept { get; set; }
        /// <summary>
        /// Oferta
        /// </summary>
        public int Offer { get; set; }
        /// <summary>
        /// WZ
        /// </summary>
        public int DeliveryNote { get; set; }
        /// <summary>
        /// KP
        /// </summary>
        public int KP { get; set; }
        /// <summary>
        /// KW
        /// </summary>
        public int KW { get; set; }
        /// <summary>
        /// MM
        /// </summary>
        public int MM { get; set; }
        /// <summary>
        /// PZ
        /// </summary>
        public int PZ { get; set; }
        /// <summary>
        /// PW
        /// </summary>
        public int PW { get; set; }
        /// <summary>
        /// RW
        /// </summary>
        public int RW { get; set; }
        /// <summary>
        /// IW
        /// </summary>
        public int IWc { get; set; }
    }
}
