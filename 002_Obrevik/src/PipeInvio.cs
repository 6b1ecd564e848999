using System;
using System.IO.Pipes;
using System.Text;

namespace Obrevik
{
    /// <summary>
    /// Pipe client.
    /// </summary>
    public class PipeInvio
    {
        /// <summary>
        /// True once the message is written; false when no server takes it within TimeOut ms.
        /// </summary>
        public bool Send(string SendStr, string PipeName, int TimeOut)
        {
            try
            {
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    pipeStream.Connect(TimeOut);
                    byte[] buffer = Encoding.UTF8.GetBytes(SendStr);
                    pipeStream.Write(buffer, 0, buffer.Length);
                    pipeStream.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Pipe send error: " + ex.Message, Utility.logType.error);
                return false;
            }
        }
    }
}
