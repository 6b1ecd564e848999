using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Obrevik
{
    /// <summary>
    /// Pipe server: raises PipeMessage with the text that each client writes.
    /// </summary>
    public class PipeRicezione
    {
        public event DelegateMessage PipeMessage;
        string _pipeName;

        /// <summary>
        /// Returns at once; a background thread waits for the client.
        /// </summary>
        public void Listen(string PipeName)
        {
            _pipeName = PipeName;
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
            Thread listener = new Thread(() => waitForClient(pipeServer));
            listener.IsBackground = true;
            listener.Start();
        }

        void waitForClient(NamedPipeServerStream pipeServer)
        {
            try
            {
                pipeServer.WaitForConnection();
                // the next client finds a server at once
                Listen(_pipeName);
                string message;
                using (StreamReader reader = new StreamReader(pipeServer))
                {
                    message = reader.ReadToEnd();
                }
                if (PipeMessage != null)
                {
                    PipeMessage(message);
                }
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Pipe receive error: " + ex.Message, Utility.logType.error);
            }
        }
    }
}
