// Stand-in for the VGamepad PC server (written for this project): sends its password, registers phones, prints their events, sends rumble/LED lines.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace VGamepadServer
{
    public class GamepadServer
    {
        static readonly Regex Registration = new Regex(@"^id=([^,~]*),(xbox|ps),(android|ios)");

        readonly string password;
        readonly int port;
        readonly IPAddress address;
        readonly List<Socket> phones = new List<Socket>();
        TcpListener listener;

        public GamepadServer(string password, int port = 5000, string address = "127.0.0.1")
        {
            this.password = password;
            this.port = port;
            this.address = IPAddress.Parse(address);
        }

        // Raised for every line printed: each registration (id=...), each event (with its ~), connections.
        public event Action<string> Received;

        public void Start()
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(AcceptPhones) { IsBackground = true, Name = "VGamepadServer accept" }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            lock (phones)
            {
                foreach (Socket phone in phones)
                {
                    try
                    {
                        phone.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException)
                    {
                    }
                    phone.Close();
                }
                phones.Clear();
            }
        }

        // Sends the text to every connected phone, raw ASCII, no newline.
        public void Send(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            lock (phones)
            {
                foreach (Socket phone in phones)
                {
                    SendTo(phone, bytes);
                }
            }
        }

        static void SendTo(Socket phone, byte[] bytes)
        {
            try
            {
                lock (phone)
                {
                    phone.Send(bytes);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        void AcceptPhones()
        {
            while (true)
            {
                Socket phone;
                try
                {
                    phone = listener.AcceptSocket();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                new Thread(() => Serve(phone)) { IsBackground = true, Name = "VGamepadServer phone" }.Start();
            }
        }

        void Serve(Socket phone)
        {
            Report("# phone connected " + phone.RemoteEndPoint);
            lock (phones)
            {
                phones.Add(phone);
            }
            SendTo(phone, Encoding.ASCII.GetBytes(password));
            var pending = new StringBuilder();
            var chunk = new byte[4096];
            try
            {
                int count;
                while ((count = phone.Receive(chunk)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(chunk, 0, count));
                    ReadMessages(phone, pending);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            lock (phones)
            {
                phones.Remove(phone);
            }
            phone.Close();
            Report("# phone disconnected");
        }

        // TCP is a stream: take every complete message off the front of what has arrived, keep the rest.
        void ReadMessages(Socket phone, StringBuilder pending)
        {
            while (pending.Length > 0)
            {
                string text = pending.ToString();
                if (text[0] == ' ')
                {
                    pending.Remove(0, 1);
                    continue;
                }
                Match registration = Registration.Match(text);
                if (registration.Success)
                {
                    pending.Remove(0, registration.Length);
                    Report(registration.Value);
                    SendTo(phone, Encoding.ASCII.GetBytes("registered:" + registration.Groups[1].Value));
                    continue;
                }
                int end = text.IndexOf('~');
                if (end < 0)
                {
                    return;
                }
                pending.Remove(0, end + 1);
                Report(text.Substring(0, end + 1));
            }
        }

        void Report(string message)
        {
            Console.Out.WriteLine(message);
            Received?.Invoke(message);
        }
    }
}
