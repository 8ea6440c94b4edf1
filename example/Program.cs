/*
 * Reads rotator calls from standard input, one per line, and runs them against a driver through
 * IRotatorV3. A background task takes queued lines in order and runs each one through reflection.
 * "Halt" skips the queue and runs at once on the reading thread, so it can interrupt a move the
 * task is still running. When input ends, the queue is closed, Main waits for the task and then
 * disposes the rotator.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ASCOM.DeviceInterface;

namespace ASCOM.MiroTo.Example
{
    /// <summary>
    /// The ASCOM client's part: creates the driver, then carries out one call a line from standard
    /// input, such as "Connected true", "Move 3", "Position", "Halt", "register" or "unregister".
    /// </summary>
    static class Program
    {
        static void Main()
        {
            IRotatorV3 rotator = new Rotator();
            var calls = new BlockingCollection<string>();
            var runner = Task.Run(() =>
            {
                foreach (string call in calls.GetConsumingEnumerable())
                    Carry(rotator, call);
            });
            string line;
            // Halt is carried out as soon as it is read, even while a move runs; the rest in order.
            while ((line = Console.ReadLine()) != null)
                if (line.Trim() == "Halt")
                    Carry(rotator, line);
                else
                    calls.Add(line);
            // Without CompleteAdding, GetConsumingEnumerable never finishes and runner.Wait would
            // block forever.
            calls.CompleteAdding();
            runner.Wait();
            // Dispose runs only after Wait, so no queued call can reach a disposed rotator.
            rotator.Dispose();
        }

        static void Carry(IRotatorV3 rotator, string call)
        {
            string[] words = call.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            // Index 0 means words[1], the first word after the member name. InvariantCulture reads
            // "2.5" as 2.5 under any culture. For "Move 3", the one float parameter gets 3f. A
            // missing word throws IndexOutOfRangeException, which the catch prints.
            object Argument(int index, Type type) => Convert.ChangeType(words[index + 1], type, CultureInfo.InvariantCulture);
            try
            {
                // Setters and methods print "done"; only property reads print a value.
                object result = "done";
                // A property given a word is set, and one without a word is read: "Connected true"
                // sets, "Position" prints.
                PropertyInfo property = typeof(IRotatorV3).GetProperty(words[0]);
                if (words[0] == "register")
                    Rotator.RegisterASCOM(typeof(Rotator));
                else if (words[0] == "unregister")
                    Rotator.UnregisterASCOM(typeof(Rotator));
                else if (property != null && words.Length > 1)
                    property.SetValue(rotator, Argument(0, property.PropertyType));
                else if (property != null)
                    result = property.GetValue(rotator);
                else
                {
                    MethodInfo method = typeof(IRotatorV3).GetMethod(words[0]) ?? throw new MissingMethodException("IRotatorV3", words[0]);
                    method.Invoke(rotator, method.GetParameters().Select((parameter, index) => Argument(index, parameter.ParameterType)).ToArray());
                }
                Console.WriteLine(words[0] + ": " + result);
            }
            catch (Exception e)
            {
                // Reflection wraps exceptions thrown inside the invoked member in
                // TargetInvocationException; unwrapping prints the driver's own exception, such as
                // NotConnectedException.
                Exception cause = e is TargetInvocationException ? e.InnerException : e;
                Console.WriteLine(words[0] + ": " + cause.GetType().Name + ": " + cause.Message);
            }
        }
    }
}
