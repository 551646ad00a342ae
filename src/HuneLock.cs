/*
 * Drives a card encoder on a COM port through two native calls, one that writes a card and one
 * that reads it back. ReadCard stores the card number it reads in the static DoorLockCardNo, which
 * callers pass as text to CheckIn or CheckOut, so a read must come before each write. CheckIn and
 * CheckOut build the same argument set from constants fixed in the constructor. They differ only
 * in the out time and in where the address mode and count come from, and each retries its native
 * call once on a nonzero result. All three native-calling methods hold the instance's lock while
 * they run.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;


namespace LockService
{
    public class HuneLock :LockBase
    {
        /// <summary>
        /// Static, so it is shared by every HuneLock; each ReadCard call overwrites it.
        /// </summary>
        private static int _DoorLockCardNo = 0;        
        public static int DoorLockCardNo { get { return _DoorLockCardNo; } set { _DoorLockCardNo = value; } }
        /// <summary>
        ///    KeyCard  门锁发卡
        //   
        ///    Com  COM端口号
        ///    _Cardno            门卡卡号
        ///    nblock            扇区卡号
        ///    Encrypt         密码加密方式
        ///    CardPass_         卡片密码
        ///    SystemCode_ 酒店系统号            
        ///    HotelCode_    酒店酒店代码
        ///    RoomPass_  指定房间密码  
        ///    Address_    地址
        ///    SDIn_       入住日期（格式：YYYY-MM-DD|MM-DD|DD-）
        ///    STIn_       入住时间（格式：DD:PPP,DD指24小时制，PPP指上下午"03:PM"）
        ///    SDOut_      离房日期（加式同上）
        ///    STOut_      离房时间（格式同上）
        ///    Level_Pass  密码级别  1:附卡    2:主房卡
        ///    PassMode      开门模式  1:正常密码开门模式   2:开门时检查开 门工作时段
        ///    AddressMode 查房方式  0:按房间地址查房   1:按楼层查房
        ///    AddressQty   查房个数  n=0~9   地址个数或楼层个数
        ///    TimeMode     时间模式  0:模式1(距2000年的天数+时分 使用) 1:模式2(使用指定的年分月日时分)
        ///    V8          开门时段启动值
        ///    V16        开门时段启动值
        ///    V24       开门时段启动值
        ///    AlwaysOpen    
        ///    OpenBolt
        ///    TerminateOld
        ///    ValidTimes
        ///    RETURN        函数返回值: 0=成功  其它数值表示失败

        [DllImport("HUNERF.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern int KeyCard(int Com,int Cardno, int nBlock, int Encrypt, [MarshalAs(UnmanagedType.VBByRefStr)] ref string CardPass, [MarshalAs(UnmanagedType.VBByRefStr)] ref string SystemCode,
                            [MarshalAs(UnmanagedType.VBByRefStr)] ref string HotelCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string RoomPass, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Address, [MarshalAs(UnmanagedType.VBByRefStr)] ref string SDIn, [MarshalAs(UnmanagedType.VBByRefStr)] ref string STIn,
                            [MarshalAs(UnmanagedType.VBByRefStr)] ref string SDOut, [MarshalAs(UnmanagedType.VBByRefStr)] ref string STOut, int Level_Pass, int PassMode, int AddressMode, int AddressQty,
                            int TimeMode, int V8, int V16, int V24, int AlwaysOpen, int OpenBolt, int TerminateOld, int ValidTimes);

        /// <summary>
        /// Returns the card's number, type, level, code, address and date-time text through the ref
        /// arguments; ReadCard treats 0 as success.
        /// </summary>
        [DllImport("HUNERF.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        extern static short ReadMessage(int Com ,int nBlock, int Encrypt, ref int CardNumber,
                    ref int CardType, ref int PassLevel, [MarshalAs(UnmanagedType.VBByRefStr)] ref string CardPass, [MarshalAs(UnmanagedType.VBByRefStr)] ref string SystemCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Address,
                   [MarshalAs(UnmanagedType.VBByRefStr)] ref string SDateTime);

        /// <summary>
        /// Serialises native calls made through one instance; BookingController makes a new
        /// instance for each operation, so this only orders calls on the same object.
        /// </summary>
        private readonly object someLock;
        private readonly int nBlock;
        private readonly int Encrypt;
        private readonly string CardPass;
        private readonly int PassLevel;
        private readonly int PassMode;
        private readonly int AddressMode;
        private readonly int AddressQty;
        private readonly int TimeMode;
        private readonly int V8;
        private readonly int V16;
        private readonly int V24;
        private readonly int AlwaysOpen;
        private readonly int OpenBolt;
        private readonly int TerminateOld;
        private readonly int ValidTimes;

        /// <summary>
        /// Sets every card-writing setting to a constant. With TerminateOld at 1, CheckIn and
        /// CheckOut always switch to pass mode 2 and always build the packed time text, so the
        /// PassMode field's value of 1 is never passed on as it is.
        /// </summary>
        public HuneLock( int comport,string systemCode,string hotelCode)
            :base(comport,systemCode,hotelCode)
        {
            someLock = new object();
            nBlock = 4;
            Encrypt = 1;
            CardPass = "82A094FFFFFF";
            PassLevel = 3;
            PassMode = 1;
            AddressMode = 0;
            AddressQty = 1;
            TimeMode = 0;
            V8 = 255;
            V16 = 255;
            V24 = 255;
            AlwaysOpen = 0;
            OpenBolt = 0;
            TerminateOld = 1;
            ValidTimes = 255;
            
        }

        /// <summary>
        /// Writes a card for the address, count and mode the caller gives, valid from now until
        /// checkOutDate, with dates formatted as yy-MM-dd and times as 24-hour HH:mm:ss.
        /// </summary>
        public override bool CheckIn(string cardNoToCheckIn, string cardAddressToCheckIn, int addressqty, int addressmode, DateTime checkOutDate)
        {
            bool results;
            lock (someLock)
            {
                string Address;
                string strData;



                string SDIn;
                string STIn;
                string SDOut;
                string STOut;

                SDIn = "";
                STIn = "";
                SDOut = "";
                STOut = "";
                strData = "";

                // Conversions.ToInteger throws on text that is not a number; BookingController's
                // catch turns that into false.
                var _Cardno = Conversions.ToInteger(cardNoToCheckIn);
                var cardPass = CardPass;
                var systemCode = _SystemCode;
                var hotelCode = _HotelCode;
                Address = cardAddressToCheckIn;
                // The in date and time always come from the clock at the moment of writing, not
                // from the caller.
                SDIn = DateTime.Now.ToString("yy-MM-dd");
                STIn = DateTime.Now.ToString("HH:mm:ss");
                SDOut = checkOutDate.ToString("yy-MM-dd");
                STOut = checkOutDate.ToString("HH:mm:ss");
                var passMode = PassMode;
                if (TerminateOld > 0)
                {
                    passMode = 2;
                }
                else
                {
                    passMode = 1;
                }
                // Packs the current time into one integer: minute/4 (integer division, 0 to 14) in
                // the low four bits, plus hour times 16, day times 512, month times 16384 and
                // (year-8)%1000%63 times 262144. The multipliers are powers of two sized so that
                // no field spills into the next. Example: minute 37, hour 14, day 15, month 3 and
                // a year term of 16 give 9+224+7680+49152+4194304 = 4251369, which DEC_to_HEX
                // turns into 40DEE9.
                if (TerminateOld > 0)
                {
                    var y = Microsoft.VisualBasic.DateAndTime.Year(Microsoft.VisualBasic.DateAndTime.Now);
                    var m = Microsoft.VisualBasic.DateAndTime.Month(Microsoft.VisualBasic.DateAndTime.Now);
                    var d = Microsoft.VisualBasic.DateAndTime.Day(Microsoft.VisualBasic.DateAndTime.Now);
                    var h = Microsoft.VisualBasic.DateAndTime.Hour(Microsoft.VisualBasic.DateAndTime.Now);
                    int packedTime = (int)Math.Round(Microsoft.VisualBasic.DateAndTime.Minute(Microsoft.VisualBasic.DateAndTime.Now) / 4 + h * 16d + d * 512d + m * 16384d + (y - 8) % 1000 % 63 * 262144d);
                    strData = DEC_to_HEX(ref packedTime);
                }
                // The packed time text goes in the room-pass slot. A nonzero result triggers one
                // retry with the same arguments, and the second result decides the return value.
                var result = KeyCard(_ComPort, _Cardno, nBlock, Encrypt, ref cardPass, ref systemCode, ref hotelCode, ref strData, ref Address, ref SDIn, ref STIn, ref SDOut, ref STOut, PassLevel, passMode, addressmode, addressqty, TimeMode, V8, V16, V24, AlwaysOpen, OpenBolt, TerminateOld, ValidTimes);
                if (result != 0)
                {
                    result = KeyCard(_ComPort, _Cardno, nBlock, Encrypt, ref cardPass, ref systemCode, ref hotelCode, ref strData, ref Address, ref SDIn, ref STIn, ref SDOut, ref STOut, PassLevel, passMode, addressmode, addressqty, TimeMode, V8, V16, V24, AlwaysOpen, OpenBolt, TerminateOld, ValidTimes);
                }
                results = result == 0;
            }
            return results;
        }

     
        /// <summary>
        /// Expires the card by writing an out date and time one hour before now. The address
        /// mode and count always come from the fields (0 and 1), whatever the caller uses for
        /// check-in.
        /// </summary>
        public override bool CheckOut(string cardNoToCheckIn, string cardAddressToCheckIn)
        {
            bool results;
            lock (someLock)
            {
                string Address;

                string strData;



                string SDIn;
                string STIn;
                string SDOut;
                string STOut;

                SDIn = "";
                STIn = "";
                SDOut = "";
                STOut = "";
                strData = "";

                var _Cardno = Conversions.ToInteger(cardNoToCheckIn);
                var cardPass = CardPass;
                var systemCode = _SystemCode;
                var hotelCode = _HotelCode;
                Address = cardAddressToCheckIn;
                SDIn = DateTime.Now.ToString("yy-MM-dd");
                STIn = DateTime.Now.ToString("HH:mm:ss");
                // The out date and time are one hour before now, so the stay written to the card
                // has already ended.
                SDOut = DateTime.Now.AddHours(-1).ToString("yy-MM-dd");
                STOut = DateTime.Now.AddHours(-1).ToString("HH:mm:ss");//時間也改
                var passMode = PassMode;
                if (TerminateOld > 0)
                {
                    passMode = 2;
                }
                else
                {
                    passMode = 1;
                }
                // Builds the same packed time text as CheckIn does.
                if (TerminateOld > 0)
                {
                    var y = Microsoft.VisualBasic.DateAndTime.Year(Microsoft.VisualBasic.DateAndTime.Now);
                    var m = Microsoft.VisualBasic.DateAndTime.Month(Microsoft.VisualBasic.DateAndTime.Now);
                    var d = Microsoft.VisualBasic.DateAndTime.Day(Microsoft.VisualBasic.DateAndTime.Now);
                    var h = Microsoft.VisualBasic.DateAndTime.Hour(Microsoft.VisualBasic.DateAndTime.Now);
                    int packedTime = (int)Math.Round(Microsoft.VisualBasic.DateAndTime.Minute(Microsoft.VisualBasic.DateAndTime.Now) / 4 + h * 16d + d * 512d + m * 16384d + (y - 8) % 1000 % 63 * 262144d);
                    strData = DEC_to_HEX(ref packedTime);
                }
                var result = KeyCard(_ComPort, _Cardno, nBlock, Encrypt, ref cardPass, ref systemCode, ref hotelCode, ref strData, ref Address, ref SDIn, ref STIn, ref SDOut, ref STOut, PassLevel, passMode, AddressMode, AddressQty, TimeMode, V8, V16, V24, AlwaysOpen, OpenBolt, TerminateOld, ValidTimes);
                if (result != 0)
                {
                    result = KeyCard(_ComPort, _Cardno, nBlock, Encrypt, ref cardPass, ref systemCode, ref hotelCode, ref strData, ref Address, ref SDIn, ref STIn, ref SDOut, ref STOut, PassLevel, passMode, AddressMode, AddressQty, TimeMode, V8, V16, V24, AlwaysOpen, OpenBolt, TerminateOld, ValidTimes);
                }
                results = result == 0;
            }
            return results;
        }

        /// <summary>
        /// Converts a positive integer to upper-case hexadecimal with no leading zeros. Each pass
        /// takes the value mod 16, maps 10 to 15 onto A to F, prepends the digit and divides by 16,
        /// until nothing is left. Because Dec is passed by ref, the caller's variable ends at 0.
        /// Zero or a negative value skips the loop and yields an empty string. Example: 255 gives
        /// F, then F, so the result is FF.
        /// </summary>
        public static string DEC_to_HEX(ref int Dec)
        {
            string Back = "";
            string X = "";

            while (Dec > 0)
            {
                X = Conversions.ToString(Dec % 16);
                switch (X ?? "")
                {
                    case "10":
                        {
                            X = "A";
                            break;
                        }

                    case "11":
                        {
                            X = "B";
                            break;
                        }

                    case "12":
                        {
                            X = "C";
                            break;
                        }

                    case "13":
                        {
                            X = "D";
                            break;
                        }

                    case "14":
                        {
                            X = "E";
                            break;
                        }

                    case "15":
                        {
                            X = "F";
                            break;
                        }
                }
                Back = X + Back;
                Dec = Dec / 16;
            }
            return Back;
        }

        /// <summary>
        /// Reads the card on the encoder, retrying once on a nonzero result, and returns true only
        /// when the last attempt returned 0.
        /// </summary>
        public override bool ReadCard()
        {   
            bool results;
            lock (someLock)
            {
                int CardNumber;
                int CardType;
                int PassLevel;

                // These locals shadow the fields of the same names; CardPass starts as the field's
                // value and SystemCode as the base class's value.
                string CardPass = "";
                string SystemCode;

                string address = "";
                string sDateTime = "";

                CardNumber = 0;
                CardType = 0;
                PassLevel = 0;
                CardPass = this.CardPass;
                SystemCode = _SystemCode;

                // Both strings are preset to 30 characters because, when passed as VBByRefStr,
                // their length is the room the native call has to write text back into.
                address = "123456789012345678901234567890";
                sDateTime = "123456789012345678901234567890";

                var retval = ReadMessage(_ComPort, nBlock, Encrypt, ref CardNumber, ref CardType, ref PassLevel, ref CardPass, ref SystemCode, ref address, ref sDateTime);
                if (retval != 0)
                {
                    retval = ReadMessage(_ComPort, nBlock, Encrypt, ref CardNumber, ref CardType, ref PassLevel, ref CardPass, ref SystemCode, ref address, ref sDateTime);
                }
                // Stored even after a failed read; BookingController only uses it when this method
                // returned true.
                DoorLockCardNo = CardNumber;
                results = retval == 0;
            }
            return results;
        
        }
    }
}
