/*
 * Checks Cl_Converter's epoch-second conversion both ways and ClM_Object's count JSON, whose
 * packet count is the row count divided by the packet size, rounded up.
 */
using System;
using System.Collections;
using MobileBase.Buisness;
using MobileBase.Utilities;
using Xunit;

namespace MobileBase.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void EpochSecondsRoundTripThroughDateTime()
        {
            // One day after the epoch is 86400 seconds.
            Assert.Equal(86400L, Cl_Converter.ConvertDateTimeToLong(new DateTime(1970, 1, 2)));
            Assert.Equal(new DateTime(2020, 5, 17, 13, 45, 10), Cl_Converter.ConvertLongToDateTime(Cl_Converter.ConvertDateTimeToLong(new DateTime(2020, 5, 17, 13, 45, 10))));
        }

        [Fact]
        public void CountJsonRoundsPacketsUp()
        {
            // 250 rows at 100 per packet need 3 packets; 0 rows need none.
            Hashtable lht_Count = (Hashtable)JSON.JSON.JsonDecode(ClM_Object.ConvertCountToJSON(250, 100));
            Assert.Equal(3, Convert.ToInt32(lht_Count["packetCount"]));
            Assert.Equal(250, Convert.ToInt32(lht_Count["count"]));
            Assert.Equal(0, Convert.ToInt32(((Hashtable)JSON.JSON.JsonDecode(ClM_Object.ConvertCountToJSON(0, 100)))["packetCount"]));
        }
    }
}
