// Stands in for the rotator device. It reads the driver's commands on standard input and writes
// its replies on standard output; socat puts it behind a pseudo-terminal. Each turn's degrees also
// go to standard error, so that a test can see how the motor turned.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MiroToDevice
{
    static class Program
    {
        const string Firmware = "Stand-in 1.0";
        const double StepsPerDegree = 1155;
        static readonly Stream Output = Console.OpenStandardOutput();
        static readonly object Gate = new object();
        static Timer timer; // kept so that the running turn's timer is not collected
        static int turn;
        static bool turning;
        static readonly Stopwatch turnTime = new Stopwatch();
        static double turnDegrees, msPerDegree;

        static void Main()
        {
            // Mono's first match is slow, and the driver waits only 200 ms for the probe's reply.
            Carry(Commands("Stop")[0].Value);
            var input = Console.OpenStandardInput();
            var buffer = new byte[256];
            int count;
            // Commands come without terminators: each read is split by the commands' shapes.
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                foreach (Match command in Commands(Encoding.ASCII.GetString(buffer, 0, count)))
                    lock (Gate)
                        Carry(command.Value);
        }

        static MatchCollection Commands(string text) => Regex.Matches(text, @"[+-]?\d+|Stop");

        static void Carry(string command)
        {
            if (command == "Stop")
            {
                if (turning)
                    EndTurn(Math.Sign(turnDegrees) * Math.Min(Math.Abs(turnDegrees), turnTime.ElapsedMilliseconds / msPerDegree));
                return;
            }
            long number = long.Parse(command, CultureInfo.InvariantCulture);
            if (number == 1500001)
            {
                Reply("MiroToLiteA" + Firmware + "A");
                return;
            }
            // From 500000 on, the slow speed with number - 1000000 steps; else the fast speed.
            bool slow = number >= 500000;
            turnDegrees = (slow ? number - 1000000 : number) / StepsPerDegree;
            msPerDegree = slow ? 250 : 140;
            turnTime.Restart();
            turning = true;
            timer = new Timer(EndOnTime, ++turn, (int)(Math.Abs(turnDegrees) * msPerDegree), Timeout.Infinite);
        }

        static void EndOnTime(object thisTurn)
        {
            lock (Gate)
                if (turning && (int)thisTurn == turn)
                    EndTurn(turnDegrees);
        }

        static void EndTurn(double degrees)
        {
            turning = false;
            string turned = degrees.ToString("0.00", CultureInfo.InvariantCulture);
            Console.Error.WriteLine("turned " + turned);
            Reply(turned + "A");
        }

        static void Reply(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            Output.Write(bytes, 0, bytes.Length);
            Output.Flush();
        }
    }
}
