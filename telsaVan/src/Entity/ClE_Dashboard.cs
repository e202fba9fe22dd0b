/*
 * Plain holder for dashboard figures: device and user counts by state, a buffer count, a decimal
 * photo size and a version string.
 */
using System;

namespace telsaVan.Entity
{
    public class ClE_Dashboard
    {
        public int ActiveDevices { get; set; }

        public int InActiveDevices { get; set; }

        public int WaitingDevices { get; set; }

        public int ActiveUsers { get; set; }

        public int InActiveUsers { get; set; }

        public int BufferCount { get; set; }

        public decimal PhotoSize { get; set; }

        public String Version { get; set; }
    }
}
