/*
 * Runs a minimal SMTP server on loopback port 25 that serves one connection at a time on a
 * background task. It answers each command with a fixed reply and saves the body of each DATA
 * command into Mails. The loop ends when Dispose stops the listener, which makes the pending
 * accept throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace rdrd.Tests
{
    /// <summary>
    /// A small SMTP server on localhost:25 that keeps the data of every mail it is sent
    /// </summary>
    public class SmtpListener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 25);
        /// <summary>
        /// Written from the background task under a lock on the list itself, so readers should take
        /// the same lock.
        /// </summary>
        public readonly List<string> Mails = new List<string>();

        public SmtpListener()
        {
            _listener.Start();
            // Start ran first, so clients can connect as soon as the constructor returns.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 localhost");
                    string line;
                    // A null line means the client closed the connection; the outer loop then
                    // waits for the next client.
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first word counts, so commands such as MAIL FROM, RCPT TO and
                        // HELO all get 250.
                        var command = line.Split(' ')[0].ToUpperInvariant();
                        if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                        if (command != "DATA") { writer.WriteLine("250 ok"); continue; }
                        writer.WriteLine("354 go on");
                        var data = new System.Text.StringBuilder();
                        // Reads up to a line holding only a dot; lines are stored exactly as read,
                        // a leading dot included.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line);
                        lock (Mails) Mails.Add(data.ToString());
                        writer.WriteLine("250 sent");
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
