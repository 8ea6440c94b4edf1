/*
 * Implements an ASCOM IRotatorV3 rotator driver for a device on a serial port. Connecting probes
 * the serial ports in turn, keeps the first one that answers as expected, and opens it through the
 * ASCOM Serial helper. Each move sends a signed count, advances the positions in timed steps, and
 * then replaces that estimate with the distance the device reports. Position, direction, speed and
 * backlash live in static fields shared with the status window and setup dialog, and are loaded
 * from and saved to the ASCOM Profile store. Connected must be set true before any move, since
 * objSerial and the direction coefficient are assigned there.
 */
#define Rotator

using ASCOM;
using ASCOM.Astrometry;
using ASCOM.Astrometry.AstroUtils;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;

namespace ASCOM.MiroTo
{
    //
    // Your driver's DeviceID is ASCOM.MiroTo.Rotator
    //
    // The Guid attribute sets the CLSID for ASCOM.MiroTo.Rotator
    // The ClassInterface/None attribute prevents an empty interface called
    // _Rotator from being created and used as the [default] interface
    //
    [Guid("509bc2b6-5f17-4f60-af3b-1f5510d8aec0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Rotator : IRotatorV3
    {
        /// <summary>
        /// Link used by every move, Halt and the return-to-zero branch; it is created only in the
        /// Connected setter after a port answers the probe, so those members need a successful
        /// connect first.
        /// </summary>
        ASCOM.Utilities.Serial objSerial;
        /// <summary>
        /// Static, so the flag is shared by every instance of the driver in the process; only the
        /// constructor and the Connected setter change it.
        /// </summary>
        internal static bool connectedState = false; // Connection state

        /// <summary>
        /// ReverseStateRead is the stored text, "true" or "false"; reversecoefficient is the ±1
        /// applied to every outgoing count and to the distance the device reports. The coefficient
        /// is 0 until the Connected setter or the Reverse setter assigns it.
        /// </summary>
        internal static string ReverseStateRead;
        internal static bool ReverseState = false;
        internal static int reversecoefficient;
        /// <summary>
        /// Set by Halt and polled once per step by the move loops, which clear it when they stop on
        /// it; each move also clears it before starting, so a Halt sent between moves has no effect
        /// on the next one.
        /// </summary>
        internal static bool haltcommand = false;
        /// <summary>
        /// True while a move or a return to zero is under way; these block their caller, so the
        /// value is seen true only from another thread.
        /// </summary>
        private bool Movingstate = false;
        private Form1 statusWindow;
        internal static bool GoZero = false;
        /// <summary>
        /// backlash is in degrees and is added to a move that reverses direction. speed selects the
        /// command format and step delay, "1" or "2"; any other text makes the move methods and the
        /// return to zero send nothing.
        /// </summary>
        internal static double backlash;
        internal static string speed;
        /// <summary>
        /// Stays null until a probe succeeds, so DriverInfo shows no firmware text before the first
        /// connect.
        /// </summary>
        internal static string firmware;
        /// <summary>
        /// Signed relative amount of the last move, backlash included, shared by Move, MoveAbsolute
        /// and MoveMechanical. A new move opposite in sign to it gets the backlash added; it starts
        /// at 0, so the first move after construction never gets compensation.
        /// </summary>
        private float positionhistory= 0;
        /// <summary>
        /// Text such as "COM3" that the setup dialog edits and WriteProfile stores; the port scan
        /// in the Connected setter does not use it to choose the port.
        /// </summary>
        internal static String comPort; // Variables to hold the currrent device configuration
        private Util utilities;
        private AstroUtils astroUtilities;
        internal TraceLogger tl;

        internal static string driverID = "ASCOM.MiroTo.Rotator";
        private static string driverDescription = "MiroTo Lite V4.3";
        internal static string comPortProfileName = "COM Port";
        /// <summary>
        /// These four strings are the value names under which position, reverse flag, speed and
        /// backlash are stored in the Profile; the defaults are passed separately to GetValue.
        /// </summary>
        internal static string ASCOMposition = "0";
        internal static string ASCOMreverse = "false";
        internal static string ASCOMspeed = "50";
        internal static string ASCOMbacklash = "0.5";
        internal static string comPortDefault = "COM1";
        internal static string traceStateProfileName = "Trace Level";
        internal static string traceStateDefault = "false";
        /// <summary>
        /// Used only to probe ports while connecting; it is closed again after each probe, and the
        /// device is then driven through objSerial.
        /// </summary>
        public static SerialPort SP = new SerialPort();
        /// <summary>
        /// Static so the status window's timer can read them while the move loops update them step
        /// by step. rotatorPosition is the sky angle, wrapped into [0, 360) at the end of each
        /// move; mechanicalPosition is the mechanical angle.
        /// </summary>
        internal static float rotatorPosition = 0;
        internal static float mechanicalPosition = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="Rotator"/> class.
        /// Must be public for COM registration.
        /// </summary>
        public Rotator()
        {
            // A new instance starts disconnected even if another instance had set the shared flag.
            connectedState = false;

            // Created before ReadProfile because ReadProfile sets tl.Enabled from the stored trace
            // flag.
            tl = new TraceLogger("", "MiroTo");
            
            ReadProfile(); // Read device configuration from the ASCOM Profile store
            // Rereads the stored sky angle and copies it into mechanicalPosition, since only the
            // sky angle is persisted; both positions therefore start equal.
            ReadPosition();
            ReadCustomization();
            tl.LogMessage("Rotator", "Starting initialisation");
            utilities = new Util();
            astroUtilities = new AstroUtils();

            // The flags start cleared; the stored reverse text loaded above is applied to
            // ReverseState only in the Connected setter.
            ReverseState = false;
            GoZero = false;
            haltcommand = false;
            tl.LogMessage("Rotator", "Completed initialisation");
        }

        //
        // PUBLIC COM INTERFACE IRotatorV3 IMPLEMENTATION
        //


        #region Common properties and methods.
        public void SetupDialog()
        {
            using (var F = new SetupDialogForm(tl))
            {
                // On OK only the trace flag and COM port are saved; speed, backlash and direction
                // are saved by WriteCustomization.
                if (F.ShowDialog() == DialogResult.OK)
                {
                    WriteProfile(); // Persist device configuration values to the ASCOM Profile store
                }
            }
        }
        
        public ArrayList SupportedActions
        {
            get
            {
                tl.LogMessage("SupportedActions Get", "Returning empty arraylist");
                return new ArrayList();
            }
        }

        public string Action(string actionName, string actionParameters)
        {
            LogMessage("", "Action {0}, parameters {1} not implemented", actionName, actionParameters);
            throw new ActionNotImplementedException("Action " + actionName + " is not implemented by this driver");
        }

        public void CommandBlind(string command, bool raw)
        {
            // CheckConnected runs first, so an unconnected call throws NotConnectedException
            // rather than MethodNotImplementedException.
            CheckConnected("CommandBlind");
            throw new MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            CheckConnected("CommandBool");
            throw new MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            CheckConnected("CommandString");
            throw new MethodNotImplementedException("CommandString");
        }

        public void Dispose()
        {
            // Clean up the tracelogger and util objects
            tl.Enabled = false;
            tl.Dispose();
            tl = null;
            utilities.Dispose();
            utilities = null;
            astroUtilities.Dispose();
            astroUtilities = null;
        }

        public bool Connected
        {
            get
            {
                LogMessage("Connected", "Get {0}", IsConnected);
                return IsConnected;
            }
            set
            {
                tl.LogMessage("Connected", "Set {0}", value);
                // A repeated connect or disconnect returns at once, so the port scan runs only on
                // a change of state.
                if (value == IsConnected)
                    return;
                if (value)
                {
                    //打开连接
                    string number = "";
                    string port="";
                    LogMessage("Connected Set", "Connecting to port {0}", comPort);
                    // Ports are probed in the order returned; the first that passes the reply
                    // check below ends the scan, and later ports are not opened.
                    string[] ports = SerialPort.GetPortNames();
                    //遍历

                    for (int i = 0; ports.Length > i; i++)
                    {
                        try {
                            // Each candidate is opened at 19200 baud with DTR and RTS on; a port
                            // that fails to open is closed and skipped.
                            SP.PortName = ports[i];  //从第一个串口开始遍历，打开
                            SP.BaudRate = 19200;
                            SP.DtrEnable = true;
                            SP.RtsEnable = true;
                            SP.Open();
                            
                        } catch (Exception) {
                            SP.Close();
                            continue;
                        }
                        // Every opened port gets a 2 s wait before the probe is written, so
                        // scanning n ports that open can take more than 2n seconds.
                        Thread.Sleep(2000);
                        //向串口发送
                        try
                        {
                            // Stale input is discarded so the ReadTo below sees only the reply to
                            // this probe; a write that takes more than 500 ms counts as a failed
                            // probe.
                            SP.DiscardInBuffer();
                            SP.WriteTimeout = 500; //读写时间为0.5秒
                            SP.WriteLine("1500001");
                        }
                        catch (Exception)
                        {
                            SP.Close();
                            continue;
                        }

                        string text = "";
                        try//读取串口
                        {
                            SP.ReadTimeout = 200;//设置读取超时时间为0.2秒
                            // The reply is 'A'-separated. The first field must be exactly
                            // "MiroToLite", and the next field is the firmware text shown by
                            // DriverInfo. If nothing arrives within 200 ms, the probe counts as
                            // failed.
                            text = SP.ReadTo("A");//读取A之前的字符，无论读到什么都结束

                        }
                        catch (Exception)
                        {
                            SP.Close();
                            continue;

                        }
                        // Any other first field closes the port and moves to the next one; on a
                        // match the port name is kept and the probe port is closed before
                        // objSerial opens it.
                        if (text == "MiroToLite")
                        {
                            firmware = SP.ReadTo("A");
                            port = ports[i];
                            SP.Close();
                            break;
                        }
                        else
                        {
                            SP.Close();
                        }


                    }
                    // Collects the digits of the found name, e.g. "COM12" gives "12", which
                    // becomes objSerial.Port.
                    for (int j = 0; j < port.Length; j++)
                    {
                        char k;

                        k = port[j];
                        if (k >= '0' & k <= '9')
                        {
                            number = number + k;
                        }
                    }
                    // No port answered: the setter returns without an exception, connectedState
                    // stays false and no status window is created.
                    if (number == "")
                    {
                        return;
                    }
                    // objSerial reopens the found port at the same 19200 baud after SP has
                    // released it.
                    objSerial = new Serial();
                    objSerial.Port = int.Parse(number); //端口号
                    objSerial.Speed = SerialSpeed.ps19200; //传输速度
                    objSerial.Connected = true;//使能通信端口

                    // The status window starts polling positions before connectedState is set.
                    ShowStatusWindow();

                    Application.DoEvents();
                    connectedState = true;

                    // comPort is rebuilt from the setup dialog's static port number, not from the
                    // port the scan found.
                    comPort = "COM"+Convert.ToString(SetupDialogForm.port);


                    // Maps the stored reverse text to the coefficient: "true" gives -1, "false"
                    // gives 1. Any other text shows a message, leaves the coefficient at its
                    // previous value and still completes the connect.
                    if (ReverseStateRead == "true")
                    {
                        ReverseState = true;
                        reversecoefficient = -1;
                    }
                    if (ReverseStateRead == "false")
                    {
                        ReverseState = false;
                        reversecoefficient = 1;
                    }
                    if ((ReverseStateRead != "false") && (ReverseStateRead != "true"))
                    {
                        MessageBox.Show("Invalid ReverseState 无效反转设置");
                    }
                }
                else
                {
                    // statusWindow exists only after a successful connect. Its window is made by
                    // ShowDialog on a pool thread, so the driver waits for it and closes it on that
                    // thread.
                    SpinWait.SpinUntil(() => statusWindow.IsHandleCreated);
                    statusWindow.Invoke(new Action(statusWindow.Close));
                    // Closes the probe port again; the device link itself is released through
                    // objSerial below.
                    SP.Close();
                    LogMessage("Connected Set", "Disconnecting from port {0}", comPort);
                    objSerial.Connected = false;
                    objSerial.Dispose();
                    connectedState = false;

                }
            }

        }
        private void ShowStatusWindow()
        {
            statusWindow = new Form1();

            // The window is built on the caller's thread but gets its handle on the pool thread,
            // where ShowDialog runs its own message loop; this keeps the Connected setter from
            // blocking until the window closes.
            Task.Run(() => statusWindow.ShowDialog());
        }

        public string Description
        {
            get
            {
                return "MiroTo Lite ASCOM driver";
            }
        }

        public string DriverInfo
        {
            get
            {
                return "Device Firmware : " + firmware;
            }
        }

        public string DriverVersion
        {
            get
            {
                return "V4.3";
            }
        }

        public short InterfaceVersion
        {
            // set by the driver wizard
            get
            {
                LogMessage("InterfaceVersion Get", "3");
                return Convert.ToInt16("3");
            }
        }

        public string Name
        {
            get
            {
                string name = "Short driver name - please customise";
                tl.LogMessage("Name Get", name);
                return name;
            }
        }
        #endregion

        #region IRotator Implementation

        // CanReverse - Implemented
        public bool CanReverse
        {
            get
            {
                return true;
            }
        }

        // Halt - Implemented
        public void Halt()
        {
            // Sends "Stop" and raises haltcommand; a move loop on another thread sees the flag at
            // its next step, stops stepping, and then still reads the device's reply as usual.
            objSerial.Transmit("Stop");
            haltcommand = true;
        }

        // IsMoving - Implemented
        public bool IsMoving
        {
            // Reflects Movingstate, which the move methods set after sending a command and clear
            // after the reply is parsed.
            get
            {
                // Return true while the rotator is moving
                return Movingstate;
            }
        }

        // Move - Implemented
        public void Move(float Position)
        {
            
            // Relative move by Position degrees; haltcommand is cleared first so an earlier Halt
            // does not stop this move.
            haltcommand = false;
            // If the new amount and positionhistory differ in sign, the amount grows by backlash
            // away from zero and backlashCorrection takes it back out of the final position. E.g.
            // last move -5, Position 10, backlash 0.5: Position becomes 10.5 and the correction
            // -0.5.
            float backlashCorrection = 0;
            // postemp keeps the requested amount so the step updates add up to it, not to the
            // amount with backlash.
            float postemp = Position;
            //回差补偿
            if (((((Position * positionhistory) < 0) & Position > 0) == true))
            {
                Position = Position + (float)(backlash);
                backlashCorrection = -1 * (float)backlash;
            }
            if (((((Position * positionhistory) < 0) & Position < 0) == true))
            {
                Position = Position - (float)(backlash);
                backlashCorrection = (float)(backlash);
            }
            //以上是回差补偿
            positionhistory = Position;
            // Degrees times 1155; the int casts below truncate toward zero, so 10.5 gives 12127.5
            // and then 12127.
            float tempposition = Position * 1155;
            float RotatorStart = rotatorPosition;
            float PAStart = mechanicalPosition;
            // Whole degrees of the adjusted amount: the loop runs that many steps, each adding
            // postemp/sleeptime, so 10.5 with postemp 10 gives ten steps of 1. Under 1 degree the
            // loop never runs and the division is never reached.
            int sleeptime = Math.Abs((int)(Position));//比例调整，主要定值计时时间。
            if ((speed == "1"))
            {
                objSerial.ClearBuffers();
                // Speed "1" sends the count plus 1000000: with coefficient 1, 12127 becomes
                // 1012127; with -1 it becomes 987873.
                int temp2 = (reversecoefficient * (int)(tempposition) + 1000000);
                // This check only writes a trace line; the move is sent either way.
                if ((mechanicalPosition + Position < 0))
                {
                    tl.LogMessage("Move", Position.ToString());
                }
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                // One step per whole degree every 260 ms; the Halt check ends the loop early, but
                // the reply is still awaited afterwards.
                for (which = 0; which < Math.Abs((int)Position); which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(260);
                    rotatorPosition = (rotatorPosition + (postemp / sleeptime));
                    mechanicalPosition = (mechanicalPosition + (postemp / sleeptime));
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;

                // The reply ends in 'A'; splitting on it leaves the distance in the first field.
                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                    // Scales to hundredths and truncates: "12.347" becomes 1234, so the position
                    // gains 12.34 after the division by 100 below.
                    serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                    // The device reply replaces the loop's estimate: start position plus the
                    // signed reported distance plus backlashCorrection. Only rotatorPosition is
                    // wrapped afterwards; mechanicalPosition is left unwrapped in this method.
                    rotatorPosition = RotatorStart + reversecoefficient*(float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                // Example: start 30, reply "10.5", coefficient 1, correction -0.5 gives 30 + 10.5
                // - 0.5 = 40.
                mechanicalPosition = PAStart + reversecoefficient*(float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                // Range with an open upper bound wraps into [0, 360): 365 becomes 5 and -10
                // becomes 350.
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位,GEM
                Movingstate = false;
                // Only the sky angle is persisted; mechanicalPosition is rebuilt from it on the
                // next construction.
                WritePosition();
                objSerial.ClearBuffers();
            }
            // Same sequence as speed "1", but the count carries no offset and each step sleeps 150
            // ms.
            if ((speed == "2"))
            {
                objSerial.ClearBuffers();
                // With coefficient -1 and 10.5 degrees this sends -12127.
                int temp2 = (reversecoefficient * (int)(tempposition));
                if ((mechanicalPosition + Position < 0))
                {
                    tl.LogMessage("Move", Position.ToString());
                }
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                for (which = 0; which < Math.Abs((int)Position); which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(150);
                    rotatorPosition = (rotatorPosition + (postemp / sleeptime));
                    mechanicalPosition = (mechanicalPosition + (postemp / sleeptime));
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;

                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                rotatorPosition = RotatorStart + reversecoefficient*(float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                mechanicalPosition = PAStart + reversecoefficient*(float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位,GEM
                Movingstate = false;
                WritePosition();
                objSerial.ClearBuffers();
            }
        }

        // MoveAbsolute - Implemented
        public void MoveAbsolute(float Position)
        {
            // Absolute move of the sky angle to Position degrees; stale input is cleared before
            // the reply is awaited.
            objSerial.ClearBuffers();
            haltcommand = false;
            // Plain difference with no wrap: from 350 to 10 it is -340, so the move runs backwards
            // through 340 degrees; this unadjusted value drives the step updates.
            float displacement = Position - rotatorPosition;//求相对位置
            // Backlash uses the same sign test as Move, on the difference instead of the amount.
            // E.g. at 100 after a +20 move with backlash 0.5, target 90 gives -10, so Position
            // becomes 89.5 and the correction +0.5.
            float backlashCorrection = 0;
            //回差补偿
            if (((((Position - rotatorPosition) * positionhistory) < 0) & (Position - rotatorPosition) > 0) == true)
            {
                Position = Position + (float)(backlash);
                backlashCorrection = -1 * (float)(backlash);
            }
            if (((((Position - rotatorPosition) * positionhistory) < 0) & (Position - rotatorPosition) < 0) == true)
            {
                Position = Position - (float)(backlash);
                backlashCorrection = (float)(backlash);
            }
            //以上是回差补偿


            positionhistory = Position - rotatorPosition;
            // Step count from the truncated ends: 89.5 and 100 give |89 - 100| = 11 steps of
            // -10/11 each.
            int sleeptime = Math.Abs((int)Position - (int)rotatorPosition);//比例调整，主要定值计时时间。
            float RotatorStart = rotatorPosition;
            float PAStart = mechanicalPosition;
            if ((speed == "1"))
            {
                // rotatorPosition is still the start angle here: (89.5 - 100) × 1155 = -12127.5,
                // cast to -12127, and speed "1" then adds 1000000.
                float tempposition = (Position - rotatorPosition) * 1155;
                int temp2 = (reversecoefficient*(int)(tempposition) + 1000000);
                tl.LogMessage("MoveAbsolute", Position.ToString());
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                for (which = 0; which < sleeptime; which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(260);
                    // Steps are not wrapped, so the status window can show values outside [0, 360)
                    // until the final Range.
                    rotatorPosition = (rotatorPosition + (displacement / sleeptime));
                    mechanicalPosition = (mechanicalPosition + (displacement / sleeptime));
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;

                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                // Distance is parsed and truncated to hundredths as in Move; both positions are
                // then set from their start values, not from the stepped estimate.
                serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                rotatorPosition = RotatorStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                mechanicalPosition = PAStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位,GEM
                Movingstate = false;
                WritePosition();
                objSerial.ClearBuffers();
            }
            if ((speed == "2"))
            {
                // Speed "2": the same count without the offset, and 150 ms per step.
                float tempposition = (Position - rotatorPosition) * 1155;
                int temp2 = (reversecoefficient*(int)(tempposition));
                tl.LogMessage("MoveAbsolute", Position.ToString());
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                for (which = 0; which < sleeptime; which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(150);
                    rotatorPosition = (rotatorPosition + (displacement / sleeptime));
                    mechanicalPosition = (mechanicalPosition + (displacement / sleeptime));
                    
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;

                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                rotatorPosition = RotatorStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                mechanicalPosition = PAStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位,GEM
                Movingstate = false;
                WritePosition();
                objSerial.ClearBuffers();
            }
        }

        // Position - Implemented
        public float Position
        {
            get
            {
                // A pending GoZero makes this read send a move back to zero and block until its
                // timed wait ends; no reply is read.
                if (GoZero)
                {
                    if (speed == "1")
                    {
                        int temp = (int)(rotatorPosition);
                        // Example at 45.7 with coefficient 1: the cast keeps 45, so the count is
                        // -51975, plus 1000000 for speed "1" giving 948025; the fraction is not
                        // sent, yet both positions are then set to 0.
                        int temp2 = (reversecoefficient * -1155) * temp + 1000000;
                        objSerial.Transmit(temp2.ToString());
                        Movingstate = true;
                        Thread.Sleep(1000);
                        // Waits 1 s plus 270 ms per degree, 1000 + 12339 ms at 45.7; speed "2"
                        // uses 150 ms per degree.
                        Thread.Sleep((int)(Math.Abs(rotatorPosition * 270)));
                        GoZero = false;
                        rotatorPosition = 0;
                        mechanicalPosition = 0;
                        Movingstate = false;
                    }
                    if (speed == "2")
                    {
                        int temp = (int)(rotatorPosition);
                        int temp2 = (reversecoefficient * -1155) * temp;
                        objSerial.Transmit(temp2.ToString());
                        Movingstate = true;
                        Thread.Sleep(1000);
                        Thread.Sleep((int)(Math.Abs(rotatorPosition * 150)));
                        GoZero = false;
                        rotatorPosition = 0;
                        mechanicalPosition = 0;
                        Movingstate = false;
                    }


                }
                // Every read writes the sky angle and the customization settings to the Profile,
                // even when nothing has changed.
                WritePosition();
                WriteCustomization();
                tl.LogMessage("Position Get", rotatorPosition.ToString());
                return rotatorPosition;
            }
        }

        // Reverse - Implemented
        public bool Reverse
        {
            get
            {
                return ReverseState;
            }

            set
            {
                // Takes effect on the next command; the new direction is stored by
                // WriteCustomization on the next Position or MechanicalPosition read.
                if (value)
                {
                    reversecoefficient = -1;
                    ReverseState = true;
                }
                else
                {
                    reversecoefficient = 1;
                    ReverseState = false;
                }
            }
        }

        // StepSize - Implemented
        public float StepSize
        {
            get
            {
                return 10;
            }
        }

        // TargetPosition - Implemented
        public float TargetPosition
        {
            get
            {
                // No separate target is kept; this returns the current sky angle, which during a
                // move is the step estimate.
                tl.LogMessage("TargetPosition Get", rotatorPosition.ToString());
                return rotatorPosition;
            }
        }

        // MechanicalPosition - Implemented
        public float MechanicalPosition
        {
            get
            {


                // Same return to zero as the Position getter; whichever of the two is read first
                // after the button press sends the move and clears GoZero.
                if (GoZero)
                {
                    if (speed == "1")
                    {
                        int temp = (int)(rotatorPosition);
                        int temp2 = (reversecoefficient * -1155) * temp + 1000000;
                        objSerial.Transmit(temp2.ToString());
                        Movingstate = true;
                        Thread.Sleep(1000);
                        Thread.Sleep((int)(Math.Abs(rotatorPosition * 270)));
                        GoZero = false;
                        rotatorPosition = 0;
                        mechanicalPosition = 0;
                        Movingstate = false;
                    }
                    if (speed == "2")
                    {
                        int temp = (int)(rotatorPosition);
                        int temp2 = (reversecoefficient * -1155) * temp;
                        objSerial.Transmit(temp2.ToString());
                        Movingstate = true;
                        Thread.Sleep(1000);
                        Thread.Sleep((int)(Math.Abs(rotatorPosition * 150)));
                        GoZero = false;
                        rotatorPosition = 0;
                        mechanicalPosition = 0;
                        Movingstate = false;
                    }


                }
                // Writes only the sky angle, so the mechanical angle returned here is not stored.
                WritePosition();
                WriteCustomization();
                return mechanicalPosition;
            }
        }

        // MoveMechanical - Implemented
        public void MoveMechanical(float Position)
        {
            // Moves the mechanical angle to Position degrees; the sky angle moves by the same
            // reported distance, so the offset between the two is kept apart from wrapping.
            objSerial.ClearBuffers();
            float displacement = Position - mechanicalPosition;//求相对位移量
            haltcommand = false;

            // Backlash follows Move and MoveAbsolute and shares positionhistory with them, so a
            // reversal relative to any earlier kind of move gets compensated.
            float backlashCorrection = 0;
            tl.LogMessage("MoveMechanical", Position.ToString());
            //回差补偿
            if (((((Position - mechanicalPosition) * positionhistory) < 0) & (Position - mechanicalPosition) > 0) == true)
            {
                Position = Position + (float)(backlash);
                backlashCorrection = -1 * (float)(backlash);
            }
            if (((((Position - mechanicalPosition) * positionhistory) < 0) & (Position - mechanicalPosition) < 0) == true)
            {
                Position = Position - (float)(backlash);
                backlashCorrection = (float)(backlash);
            }
            //以上是回差补偿


            positionhistory = Position - mechanicalPosition;
            // Whole-degree step count from the truncated ends, as in MoveAbsolute.
            int sleeptime = Math.Abs((int)Position - (int)mechanicalPosition);
            float RotatorStart = rotatorPosition;
            float PAStart = mechanicalPosition;
            if ((speed == "1"))
            {
                // Count from the difference to the mechanical angle, which the loop has not yet
                // changed.
                float tempposition = (Position - mechanicalPosition) * 1155;
                int temp2 = (reversecoefficient * (int)(tempposition) + 1000000);
                tl.LogMessage("MoveAbsolute", Position.ToString());
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                for (which = 0; which < sleeptime; which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(260);
                    mechanicalPosition = (mechanicalPosition + (displacement / sleeptime));
                    rotatorPosition = (rotatorPosition + (displacement / sleeptime));
                    // Unlike the other two moves, the sky angle is wrapped on each step, so the
                    // status window stays in [0, 360) during the move.
                    rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;
                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                // Mechanical angle from its own start plus the reported distance; it is wrapped
                // only after the branches.
                mechanicalPosition = PAStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = RotatorStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));
                Movingstate = false;
                WritePosition();
                objSerial.ClearBuffers();
            }
            if ((speed == "2"))
            {
                // Speed "2": no offset on the count and 150 ms per step.
                float tempposition = (Position - mechanicalPosition) * 1155;
                int temp2 = (reversecoefficient * (int)(tempposition));
                tl.LogMessage("MoveAbsolute", Position.ToString());
                objSerial.Transmit(temp2.ToString());
                Movingstate = true;
                int which;
                for (which = 0; which < sleeptime; which = (which + 1))
                {
                    if (haltcommand)
                    {
                        haltcommand = false;
                        break;

                    }
                    Thread.Sleep(150);
                    mechanicalPosition = (mechanicalPosition + (displacement / sleeptime));
                    rotatorPosition = (rotatorPosition + (displacement / sleeptime));
                    rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位
                }
                objSerial.ReceiveTimeout = 5;
                string[] serialreceivestring;
                serialreceivestring = objSerial.ReceiveTerminated("A").Split('A');
                serialreceivestring[0] = ((int)(Convert.ToDouble(serialreceivestring[0], CultureInfo.InvariantCulture) * 100)).ToString();
                mechanicalPosition = PAStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = RotatorStart + reversecoefficient * (float)Convert.ToDouble(serialreceivestring[0]) / 100 + backlashCorrection;
                rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位
                Movingstate = false;
                WritePosition();
                objSerial.ClearBuffers();

            }
            // After the speed branches, both positions are wrapped into [0, 360).
            mechanicalPosition = (float)(astroUtilities.Range(mechanicalPosition, 0, true, 360, false));//转动到0位
            rotatorPosition = (float)(astroUtilities.Range(rotatorPosition, 0, true, 360, false));//转动到0位
        }

        // Sync - Implemented
        public void Sync(float Position)
        {
            tl.LogMessage("Sync", Position.ToString());
            
            // Only the sky angle is reset, wrapped so -90 becomes 270; mechanicalPosition keeps
            // its value, and the new angle is stored on the next WritePosition.
            rotatorPosition = (float)(astroUtilities.Range(Position, 0, true, 360, false));//转动到0位
        }
        #endregion
        #region ASCOM Registration

        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered. 
        //
        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            using (var P = new ASCOM.Utilities.Profile())
            {
                // DeviceType selects the Rotator section, the same one the Read and Write helpers
                // use.
                P.DeviceType = "Rotator";
                if (bRegister)
                {
                    P.Register(driverID, driverDescription);
                }
                else
                {
                    P.Unregister(driverID);
                }
            }
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is successfully built.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During setup, when the installer registers the assembly for COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually register a driver with ASCOM.
        /// </remarks>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is unregistered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is cleaned or prior to rebuilding.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During uninstall, when the installer unregisters the assembly from COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually unregister a driver from ASCOM.
        /// </remarks>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        #endregion
        #region Private properties and methods
        // here are some useful properties and methods that can be used as required
        // to help with driver development

        /// <summary>
        /// Returns true if there is a valid connection to the driver hardware
        /// </summary>
        private bool IsConnected
        {
            get
            {
                // Reads the static flag, so every instance reports the same state.
                return connectedState;
            }
        }

        /// <summary>
        /// Use this function to throw an exception if we aren't connected to the hardware
        /// </summary>
        /// <param name="message"></param>
        private void CheckConnected(string message)
        {
            // Only the Command methods call this; the move methods do not check the connection.
            if (!IsConnected)
            {
                throw new NotConnectedException(message);
            }
        }

        /// <summary>
        /// Read the device configuration from the ASCOM Profile store
        /// </summary>
        internal void ReadProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                // Trace flag and COM port come from the Profile with defaults false and COM1; the
                // trace text must be a boolean text for Convert.ToBoolean.
                tl.Enabled = Convert.ToBoolean(driverProfile.GetValue(driverID, traceStateProfileName, string.Empty, traceStateDefault));
                comPort = driverProfile.GetValue(driverID, comPortProfileName, string.Empty, comPortDefault);
                // The stored position is read again in ReadPosition, which also fills
                // mechanicalPosition.
                rotatorPosition = (float)Convert.ToDouble(driverProfile.GetValue(driverID, ASCOMposition, string.Empty, "0"));
            }
        }

        internal void ReadPosition()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                // Parsed with the current culture, the same culture WritePosition formats with.
                rotatorPosition = (float)Convert.ToDouble(driverProfile.GetValue(driverID, ASCOMposition, string.Empty, "0"));
                mechanicalPosition = rotatorPosition;
            }
        }
        /// <summary>
        /// Read customizable profile
        /// </summary>
        internal void ReadCustomization()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                ReverseStateRead = driverProfile.GetValue(driverID, ASCOMreverse, string.Empty, "false");
                // Speed defaults to "2" when none is stored; backlash is read with the invariant
                // culture so "0.5" parses the same in any locale.
                speed = driverProfile.GetValue(driverID, ASCOMspeed, string.Empty, "2");
                backlash = Convert.ToDouble(driverProfile.GetValue(driverID, ASCOMbacklash, string.Empty, "0.5"), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Write the device configuration to the  ASCOM  Profile store
        /// </summary>
        internal void WriteProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                driverProfile.WriteValue(driverID, traceStateProfileName, tl.Enabled.ToString());
                // Stores whatever comPort holds, which the setup dialog sets on OK.
                driverProfile.WriteValue(driverID, comPortProfileName, comPort.ToString());
            }
        }

        /// <summary>
        /// Write the rotator position to the  ASCOM  Profile store
        /// </summary>
        internal void WritePosition()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                // Formatted with the current culture, paired with the parse in ReadProfile and
                // ReadPosition.
                driverProfile.WriteValue(driverID, ASCOMposition, rotatorPosition.ToString());
            }
        }
        /// <summary>
        /// Write the customizable settings to the  ASCOM  Profile store
        /// </summary>
        internal void WriteCustomization()
        {
            string temp;
            // The stored reverse flag is derived from the coefficient: 1 writes "false" and -1
            // writes "true". While it is unset (0) before the first connect, the stored text stays.
            if(reversecoefficient==1)
            {
                temp = "false";
            }
            else if (reversecoefficient == -1)
            {
                temp = "true";
            }
            else
            {
                temp = ReverseStateRead;
            }
            
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Rotator";
                driverProfile.WriteValue(driverID, ASCOMreverse, temp);
                // Speed is written back as loaded; backlash uses the invariant culture to match
                // ReadCustomization.
                driverProfile.WriteValue(driverID, ASCOMspeed, speed);
                driverProfile.WriteValue(driverID, ASCOMbacklash, backlash.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Log helper function that takes identifier and message strings
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="message"></param>
        internal void LogMessage(string identifier, string message, params object[] args)
        {
            // message is a composite format string whose {0}, {1} slots are filled from args.
            string msg = string.Format(message, args);
            tl.LogMessage(identifier, msg);
        }
        #endregion
    }
}
