/*
 * Tests check-in and check-out of rooms through the program's entry point, then checks the box
 * texts and the card fields left in COM1.card. Further tests cover a missing card and a missing
 * room database.
 */
using System;
using System.IO;
using Xunit;

namespace LockService.Tests
{
    public class RoomTests : Desk
    {
        [Fact]
        public void CheckInOneRoomWritesItsAddressUntilTheEndOfTheStay()
        {
            // The card stores its time in whole seconds, so the lower bound is moved back a
            // second.
            var before = DateTime.Now.AddSeconds(-1);
            Assert.Equal(new[] { "Check-in card successfully" }, Run("1", "SYS", "HOTEL", "0", "101", "15-03-2024 02:30 PM", "1", "2", "30"));
            var card = Card();
            Assert.Equal(("01010100101", "0", "1"), (card["Address"], card["AddressMode"], card["AddressQty"]));
            // The stay arguments 1, 2 and 30 give 1 day, 2 hours and 30 minutes, and the extra 7
            // minutes seen in CardTests make it 2:37.
            var stay = new TimeSpan(1, 2, 37, 0);
            Assert.InRange(OutTime(card), before + stay, DateTime.Now + stay);
        }

        [Theory]
        [InlineData("101%102", "0101010010101010100102")]
        [InlineData("101%999", "01010100101")]
        public void CheckInSeveralRoomsJoinsTheirAddressesAndCountsEachRoom(string rooms, string addresses)
        {
            // Mode 1 with rooms split by % writes address mode 2. AddressQty counts each room
            // given, even room 999, whose address does not appear in the joined string.
            Assert.Equal(new[] { "Check-in card successfully" }, Run("1", "SYS", "HOTEL", "1", rooms, "15-03-2024 10:30 AM", "1", "0", "0"));
            var card = Card();
            Assert.Equal((addresses, "2", "2"), (card["Address"], card["AddressMode"], card["AddressQty"]));
        }

        [Fact]
        public void CheckOutWritesTheRoomExpiredBeforeNow()
        {
            // Check-out shows a "Checkout" box before the success box.
            Assert.Equal(new[] { "Checkout", "Check-out card successfully" }, Run("1", "SYS", "HOTEL", "2", "102", "15-03-2024 10:30 AM", "0", "0", "0"));
            var card = Card();
            Assert.Equal("01010100102", card["Address"]);
            Assert.True(OutTime(card) < DateTime.Now);
        }

        [Fact]
        public void CheckInWithNoCardOnTheEncoderFails()
        {
            File.Delete("COM1.card");
            Assert.Equal(new[] { "Check-in card failed" }, Run("1", "SYS", "HOTEL", "0", "101", "15-03-2024 10:30 AM", "1", "0", "0"));
        }

        [Fact]
        public void WithNoRoomDatabaseTheErrorShowsAndTheAddressIsEmpty()
        {
            var database = Path.Combine(ExeDirectory, "HDATA.mdb");
            // The database is moved out of the executable's folder so that the room lookup cannot
            // find it.
            File.Move(database, database + ".away");
            try
            {
                var texts = Run("1", "SYS", "HOTEL", "0", "101", "15-03-2024 10:30 AM", "1", "0", "0");
                // The first of the two boxes is the database error. Check-in still reports
                // success, but it writes an empty address.
                Assert.Equal(2, texts.Count);
                Assert.Equal("Check-in card successfully", texts[1]);
                Assert.Equal("", Card()["Address"]);
            }
            finally
            {
                // The database is restored in finally so that later tests find it even when an
                // assertion fails.
                File.Move(database + ".away", database);
            }
        }
    }
}
