/*
 * Runs once per launch as a command-line tool and reports its results in message boxes. Nine
 * arguments mean a card write, and the fourth argument picks a one-room check-in, a multi-room
 * check-in or a check-out. Room names are turned into encoder addresses by GetRoomAddress, which
 * reads an Access database beside the executable. Eight arguments clear the card, using only the
 * first three values. Any other count, and any exception while parsing or calling, shows the
 * invalid-parameter message.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

using System.Reflection;

namespace LockService
{
    static class Program
    {
        
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                BookingController bc = new BookingController();
              
               
                       int ComPort;
                       string SystemCode;
                       string HotelCode;
                       int RoomPass;
                       string RoomNo;
                       string RoomAddresses;
                       int day,month,year;
                       DateTime dt;
                       string Time;
                       DateTime dtTime;
                       TimeSpan date1;
                       DateTime dt2;
                       Double noOfDay;
                       Double noOfHour;
                       Double noOfMinute;
                  

                    if (args.Length == 9)
                     {
                         // Convert.ToInt16 throws on text that is not a number or lies outside
                         // -32768 to 32767; the outer catch reports that as an invalid parameter.
                         ComPort = Convert.ToInt16(args[0].ToString());
                         SystemCode = args[1].ToString();
                         HotelCode = args[2].ToString();
                         RoomPass = Convert.ToInt16(args[3].ToString());
                         RoomNo = args[4].ToString();
                        // The sixth argument is read by position: a two-digit day at 0, the month
                        // at 3, a four-digit year at 6, then an 8-character 12-hour time at 11.
                        // The time is parsed as hh:mm tt, so 02:30 PM gives 14:30. A shorter
                        // string makes Substring throw.
                        string Indt = args[5].ToString();                        
                        day = Convert.ToInt32(Indt.Substring(0, 2));
                        month = Convert.ToInt32(Indt.Substring(3, 2));
                        year = Convert.ToInt32(Indt.Substring(6, 4));
                        dt=new DateTime(year,month,day);
                        Time=Indt.ToString().Substring(11,8);
                        dtTime = DateTime.ParseExact(Time, "hh:mm tt",System.Globalization.CultureInfo.InvariantCulture);
                        date1 = dtTime.TimeOfDay;
                        dt2 = dt + new TimeSpan(dtTime.Hour, dtTime.Minute, 0);

                        noOfDay=Convert.ToDouble(args[6].ToString());
                        noOfHour=Convert.ToDouble(args[7].ToString());
                        noOfMinute=Convert.ToDouble(args[8].ToString());
                       

                        if (RoomPass == 0)
                        {
                            // The check-in passes DateTime.Now rather than the parsed dt2, so the
                            // out time is counted from the moment of the run, using the last three
                            // arguments.
                            if (bc.CheckIn(ComPort, SystemCode, HotelCode, GetRoomAddress(RoomNo), DateTime.Now, 0, 1, noOfDay, noOfHour, noOfMinute, 0, 0))
                            {
                                MessageBox.Show("Check-in card successfully", "Successed");
                            }
                            else
                            {
                                MessageBox.Show("Check-in card failed", "Failed");
                            }
                        }
                        else if(RoomPass==1)
                         {
                             string RoomAddress = "";
                             int Qty = 0;
                             // Room names are separated by '%' and their addresses are
                             // concatenated in order. Each piece, including empty ones, adds one
                             // to Qty, so 101%102 gives two lookups and a count of 2.
                             foreach (string room in RoomNo.Split('%'))
                             {
                                 RoomAddress = RoomAddress + GetRoomAddress(room);
                                 Qty = Qty + 1;
                             }

                             // Several rooms are written with address mode 2 and the counted
                             // quantity.
                             if (bc.CheckIn(ComPort, SystemCode, HotelCode, RoomAddress, DateTime.Now, 2, Qty, noOfDay, noOfHour, noOfMinute, 0, 0))
                             {
                                 MessageBox.Show("Check-in card successfully", "Successed");
                             }
                             else
                             {
                                 MessageBox.Show("Check-in card failed", "Failed");
                             }
                         }
                        else
                        {
                            // Any RoomPass other than 0 or 1 takes the check-out path, which first
                            // shows a plain Checkout box.
                            MessageBox.Show("Checkout");
                            if (bc.CheckOut(ComPort, SystemCode, HotelCode, GetRoomAddress(RoomNo)))
                            {
                                MessageBox.Show("Check-out card successfully", "Successed");
                            }
                            else
                            {
                                MessageBox.Show("Check-out card failed", "Failed");
                            }
                        }
                    }
                    else if (args.Length == 8)
                    {
                        // Only the first three values reach ClearCard, and a successful clear
                        // shows nothing.
                        ComPort = Convert.ToInt16(args[0].ToString());
                        SystemCode = args[1].ToString();
                        HotelCode = args[2].ToString();
                        RoomPass = Convert.ToInt16(args[3].ToString());

                        if (bc.ClearCard(ComPort, SystemCode, HotelCode))
                        {
                           
                        }
                        else
                        {
                            MessageBox.Show("Clear card failed", "Failed");
                        }
                   
                    }
                    else
                    {
                        MessageBox.Show("Invalid Parameter", "Invalid Parameter");
                    }
               
            }
            catch
            {
                MessageBox.Show("Invalid Parameter","Invalid Parameter");
            }

        }
        /// <summary>
        /// Looks up the address for one room name in table H_ROOM of HDATA.mdb in the executable's
        /// directory. Returns an empty string when no row matches or when any step fails.
        /// </summary>
        static string GetRoomAddress(string RoomNo)
        {
            
            var parentDirectory = Assembly.GetExecutingAssembly().Location;

            var parentFilename = Assembly.GetExecutingAssembly().ManifestModule.Name;

            // Removes the module file name from the assembly's full path, leaving the directory
            // with its trailing separator.
            string tmpParentDirectory = Regex.Replace(parentDirectory, parentFilename, "");

           String AccessDatabasePath;

           AccessDatabasePath = tmpParentDirectory + "HDATA.mdb";
            string Address="";
            OleDbConnection myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessDatabasePath + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD;");
            try
            {
                DataTable ds = new DataTable();
                myConnection.Open();
                string mySelectQuery = "SELECT * FROM H_ROOM WHERE ROOMNAME = ?";
                OleDbCommand myCommand = new OleDbCommand(mySelectQuery, myConnection);
                // The name is sent as an OLE DB positional parameter, and a null name is sent as
                // an empty string.
                myCommand.Parameters.AddWithValue("@ROOMNAME", RoomNo ?? "");
                OleDbDataReader dr= myCommand.ExecuteReader();
                if (dr.HasRows)
                {
                    ds.Load(dr);					
                    foreach (DataRow dataRow in ds.Rows)
                    {
                        // Rows are checked again for an exact, case-sensitive string match, and
                        // the first match's RoomAddr is used.
                        if (dataRow["RoomName"].ToString() == RoomNo)
                        {
                            Address = dataRow["RoomAddr"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and swallowed; the connection is closed in
                // either case.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                myConnection.Close();
            }
            return Address;
        }
       
    }
}
