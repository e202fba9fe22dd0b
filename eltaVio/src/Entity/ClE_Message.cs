/*
 * Plain record of a message text for a device, with a long Timestamp, a Time string and a Count.
 */
namespace eltaVio.Entity
{
    public class ClE_Message
    {
        public int MessageId { get; set; }
        public string Message { get; set; }
        public string DeviceId { get; set; }
        public long Timestamp { get; set; }
        public string Time { get; set; }
        public int Count { get; set; }
    }
}
