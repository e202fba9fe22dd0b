using System;

namespace telsaVan.Entity
{
    /// <summary>
    /// Wiadomość
    /// </summary>
    public class ClE_Message
    {
        /// <summary>
        /// Id wiadomości
        /// </summary>
        public int MessageId { get; set; }
        /// <summary>
        /// Tresć wiadomosci
        /// </summary>
        public string MessageText { get; set; }
        /// <summary>
        /// Użytkonik dla którego jest wiadomość
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// Czy przeczytana
        /// </summary>
        public short Read { get; set; }
        /// <summary>
        /// Data wysłania
        /// </summary>
        public DateTime SendDate { get; set; }
        /// <summary>
        /// Data przeczytania
        /// </summary>
        public DateTime ReadDate { get; set; }
        /// <summary>
        /// Imie i nazwisko, lub login osoby, do ktorej nalezy archiwum
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Czas wysłania wiadomości
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// ile wiadomosci od danego uzytkownika w danej dobie
        /// </summary>
        public int Count { get; set; }
    }
}
