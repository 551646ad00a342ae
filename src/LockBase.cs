/*
 * Holds the port and the two codes that every lock type needs, and provides a factory that always
 * returns a HuneLock built from them.
 */
using System;

namespace LockService
{
    public abstract class LockBase
    {
       /// <summary>
       /// Internal so that the subclass can pass these values to its native calls.
       /// </summary>
       internal int _ComPort;
       internal string _HotelCode;
       internal string _SystemCode;
      

       public LockBase( int comport,string systemCode,string hotelCode)
       {
         
           _ComPort=comport;
           _SystemCode=systemCode;
           _HotelCode=hotelCode;
          
       }

      /// <summary>
      /// The base versions of CheckIn, CheckOut and ReadCard do nothing and return false; a lock
      /// type overrides them to talk to its hardware.
      /// </summary>
      public virtual bool CheckIn(string cardNoToCheckIn , string cardAddressToCheckIn, int AddressQty, int AddressMode, DateTime checkOutDate)   
       {
           bool returnValue = false;
           return returnValue;
       }

      public virtual bool CheckOut(string cardNoToCheckIn, string cardAddressToCheckIn)
      {
          bool returnValue = false;
          return returnValue;
      }

      public static LockBase CreateDoorLock(int comport, string systemCode, string hotelCode)
      {
          LockBase returnValue = new HuneLock(comport, systemCode, hotelCode);          
          return returnValue;
      }
      public virtual bool ReadCard()
      {
          bool returnValue = false;
          return returnValue;
      }
       
    }
}
