/*
 * Tests how cards get written, both by starting the program through Desk.Run and by calling
 * BookingController directly, then reading back the fields that the COM1.card file holds. The
 * tests cover clearing a card, failure with no card on the encoder, the check-out time, and the
 * packed time in the RoomPass field. Packed reproduces HuneLock's time packing so the expected
 * field value can be worked out.
 */
using System;
using System.IO;
using Xunit;

namespace LockService.Tests
{
    public class CardTests : Desk
    {
        [Fact]
        public void ClearCardWritesTheZeroAddressExpiredYesterday()
        {
            // A successful clear shows no box at all, so the list of box texts is empty.
            Assert.Empty(Run("1", "SYS", "HOTEL", "0", "", "", "", ""));
            var card = Card();
            Assert.Equal("00000000000", card["Address"]);
            // The cleared card's check-out date is the day before the run, in yy-MM-dd form.
            Assert.Equal(DateTime.Now.AddDays(-1).ToString("yy-MM-dd"), card["SDOut"]);
        }

        [Fact]
        public void ClearCardWithNoCardOnTheEncoderFails()
        {
            File.Delete("COM1.card");
            // With the card file gone, exactly one failure box is shown.
            Assert.Equal(new[] { "Clear card failed" }, Run("1", "SYS", "HOTEL", "0", "", "", "", ""));
        }

        [Fact]
        public void CheckInExpiresAfterTheStayAndSevenMinutes()
        {
            // From a start of 10:00 on 15 March 2024, the expected out time of 10:07 on 17 March
            // is two days and seven minutes later.
            Assert.True(new BookingController().CheckIn(1, "SYS", "HOTEL", "01010100101", new DateTime(2024, 3, 15, 10, 0, 0), 0, 1, 2, 0, 0, 0, 0));
            Assert.Equal(new DateTime(2024, 3, 17, 10, 7, 0), OutTime(Card()));
        }

        [Fact]
        public void PackedTimeGoesInTheRoomPasswordSlot()
        {
            int packed = 4251305, zero = 0;
            // 4251305 is 0x40DEA9, while zero gives an empty string, not "0".
            Assert.Equal("40DEA9", HuneLock.DEC_to_HEX(ref packed));
            Assert.Equal("", HuneLock.DEC_to_HEX(ref zero));
            var before = DateTime.Now;
            Assert.True(new BookingController().ClearCard(1, "SYS", "HOTEL"));
            // Both the time before the call and the time after it are accepted, since the minute
            // may change while the card is written.
            Assert.Contains(Card()["RoomPass"], new[] { Packed(before), Packed(DateTime.Now) });
        }

        // HuneLock's packing: 2024-03-15 10:37 gives 4251305.
        private static string Packed(DateTime time)
        {
            // The minutes are stored in 4-minute steps. Tracing 10:37 on 2024-03-15: 9 + 160 +
            // 7680 + 49152 + 16 * 262144 = 4251305, since (2024 - 8) % 1000 % 63 is 16.
            int value = time.Minute / 4 + time.Hour * 16 + time.Day * 512 + time.Month * 16384 + (time.Year - 8) % 1000 % 63 * 262144;
            return value.ToString("X");
        }
    }
}
