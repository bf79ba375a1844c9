using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CableInterface.Cable;
using CableInterface.UxRT;
using Teltarex;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// UxRT over Utils.SerialPort on the Teltarex cable's simulated COM port (stubs/comport.c, a
    /// loopback: what is sent comes back). The port name COM7 comes from the seeded registry.
    /// </summary>
    public class UxRTTests
    {
        private static UxRTInterface FindUxRTInterface()
        {
            TeltarexCableManager manager = new TeltarexCableManager();
            manager.Init();
            Cable[] cables = manager.GetConnectedCables();
            Assert.Single(cables);
            return cables[0].getUxRTInterface();
        }

        /// <summary>
        /// Collects what UxRT raises: received text, errors and connection changes.
        /// </summary>
        private class Terminal
        {
            public readonly UxRT.UxRT Port;
            public readonly StringBuilder Received = new StringBuilder();
            public readonly List<string> Errors = new List<string>();
            public int Connects;
            public int Disconnects;

            public Terminal(UxRTInterface itf, bool USRT)
            {
                Port = new UxRT.UxRT(itf, USRT);
                Port.DataReceived += delegate(byte[] data, int length)
                {
                    lock (Received) Received.Append(Encoding.ASCII.GetString(data, 0, length));
                };
                Port.Error += delegate(string message) { Errors.Add(message); };
                Port.Connected += delegate { Connects++; };
                Port.Disconnected += delegate { Disconnects++; };
            }

            public string WaitFor(string text)
            {
                DateTime end = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < end)
                {
                    lock (Received)
                    {
                        if (Received.ToString().Contains(text))
                            break;
                    }
                    // The port raises its events on this thread's message loop, as in the GUI.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                lock (Received) return Received.ToString();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SentLinesComeBackAndReconnectWorks(bool USRT)
        {
            UxRTInterface itf = FindUxRTInterface();
            Terminal t = new Terminal(itf, USRT);

            Assert.Equal(USRT ? @"COM7\USRT" : "COM7", t.Port.DeviceName);
            t.Port.Connect();
            Assert.True(t.Port.IsConnected);
            t.Port.ReadTimeout = 100;
            t.Port.ReadBuffer = 1024;
            Assert.Equal(100, t.Port.ReadTimeout);
            Assert.Equal(1024, t.Port.ReadBuffer);

            t.Port.Send(Encoding.ASCII.GetBytes("hello\r"));
            Assert.Equal("hello\r\n", t.WaitFor("hello\r\n"));

            // Pull-mode writes: each chunk is asked for when the previous one is written.
            Queue<string> chunks = new Queue<string>(new string[] { "ab", "cd\n" });
            t.Port.RegisterForWrite(delegate(int num)
            {
                return chunks.Count > 0 ? Encoding.ASCII.GetBytes(chunks.Dequeue()) : null;
            });
            Assert.EndsWith("abcd\r\n", t.WaitFor("abcd\r\n"));

            t.Port.Disconnect();
            Assert.False(t.Port.IsConnected);
            t.Port.Connect();
            t.Port.Send(Encoding.ASCII.GetBytes("again\n"));
            Assert.EndsWith("again\r\n", t.WaitFor("again\r\n"));
            Assert.Equal(20, t.Port.Sent);

            t.Port.ShutDown();
            Assert.Empty(t.Errors);
            Assert.Equal(2, t.Connects);
            Assert.Equal(2, t.Disconnects);
            // The mode is free again: a new UxRT can take it.
            new UxRT.UxRT(itf, USRT).ShutDown();
        }

        [Fact]
        public void ErrorsAreReported()
        {
            UxRTInterface itf = FindUxRTInterface();
            Terminal t = new Terminal(itf, false);

            t.Port.Send(Encoding.ASCII.GetBytes("x"));
            Assert.Equal("Device not open.", t.Errors[0]);

            // The port opens only once at a time, so a second terminal on it cannot connect.
            t.Port.Connect();
            // A chunk the port refuses ends that pull-mode write, so a new one may start.
            t.Port.RegisterForWrite(delegate(int num) { return new byte[0]; });
            t.Port.RegisterForWrite(delegate(int num) { return null; });
            Assert.Equal(new string[] { "Device not open.", "Error writing to device." }, t.Errors);
            itf.releaseUxRT();
            Terminal second = new Terminal(itf, false);
            second.Port.Connect();
            Assert.Equal("Error opening device", second.Errors[0]);
            Assert.Equal(0, second.Connects);
            t.Port.ShutDown();
        }
    }
}
