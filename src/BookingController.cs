/*
 * Each public method creates a fresh lock object for the given port and codes and reads the card
 * on the encoder first. It then writes to the card, using the card number that the read left in
 * HuneLock.DoorLockCardNo. A failed read, a failed write and any exception all come back as false.
 */
using System;

namespace LockService
{
    public class BookingController
    {

        /// <summary>
        /// The out time passed on is CheckinDateTime plus noOfDay days, noOfHour hours and
        /// noOfMinute+7 minutes; for example, 10:00 with 1, 2 and 0 gives 12:07 the next day.
        /// </summary>
        public bool CheckIn(int ComPort,string SystemCode,string HotelCode, string RoomAddress,DateTime CheckinDateTime,int AddressMode,int AddressQty,Double noOfDay ,Double noOfHour ,Double noOfMinute ,Double noOfSecond ,Double noOfMiniSecond)
        {
            try
            {
                LockBase mybase = LockBase.CreateDoorLock(ComPort, SystemCode, HotelCode);

                if (mybase.ReadCard())
                {
                    return mybase.CheckIn(LockService.HuneLock.DoorLockCardNo.ToString(), RoomAddress, AddressQty, AddressMode, CheckinDateTime.AddDays(noOfDay).AddHours(noOfHour).AddMinutes(noOfMinute + 7));
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                
                return false;
            }           
        }

        public bool CheckOut(int ComPort, string SystemCode, string HotelCode, string RoomAddress)
        {

            try
            {
                LockBase mybase = LockBase.CreateDoorLock(ComPort, SystemCode, HotelCode);
                if (mybase.ReadCard())
                {
                    return mybase.CheckOut(LockService.HuneLock.DoorLockCardNo.ToString(), RoomAddress);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                
                return false;
            }
        }
        public bool ClearCard(int ComPort, string SystemCode, string HotelCode)
        {
            try
            {
                LockBase mybase = LockBase.CreateDoorLock(ComPort, SystemCode, HotelCode);                
                if (mybase.ReadCard())
                {
                    // Rewrites the card as a check-in with an out time one day before now, with
                    // address count 1 and address mode 0, so the card carries an out time that has
                    // already passed.
                    return mybase.CheckIn(LockService.HuneLock.DoorLockCardNo.ToString(), "00000000000", 1, 0, DateTime.Now.AddDays(-1));
                }
                else
                {
                    return false;
                }                
            }
            catch (Exception ex)
            {

                return false;
            }
        }
    }
}
