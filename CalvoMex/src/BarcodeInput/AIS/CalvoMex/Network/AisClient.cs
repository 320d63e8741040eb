/*
 * Connects to a serial device called AIS. The constructor sets the given port to 9600 baud, 8 data
 * bits, no parity and one stop bit, with a carriage return as the line terminator. It does not
 * open the port, and BaseStream can only be used on an open port. Reads and writes go straight
 * through BaseStream rather than ReadLine or WriteLine, so NewLine serves only as the terminator
 * that ReadVinAsync looks for and SendDoorResultAsync appends. Every message in either direction
 * is echoed to the console as an escaped C# literal.
 */
namespace CalvoMex.BarcodeInput.AIS.CalvoMex.Network
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Threading;


    public class AisClient
    {
        private SerialPort Port { get; }

        /// <summary>
        /// Changing NewLine here changes the terminator in both directions, because reads search
        /// for NewLine[0] and writes append the whole NewLine.
        /// </summary>
        public AisClient(SerialPort port)
        {
            this.Port = port;

            // Setup port characteristics
            this.Port.BaudRate = 9600;
            this.Port.DataBits = 8;
            this.Port.Parity = Parity.None;
            this.Port.StopBits = StopBits.One;
            this.Port.NewLine = "\r";
        }

        /// <summary>
        /// Gathers chunks into one 32-byte buffer until a carriage return arrives, then returns the
        /// UTF-8 text before it. For example, chunks "1HG" and "CM\r" move offset to 3 and then 6,
        /// the second search finds '\r' at index 5, and the result is "1HGCM". Any bytes after the
        /// terminator in the same chunk are dropped.
        /// </summary>
        public async Task<string> ReadVinAsync()
        {
            var buffer = new byte[32];

            // keep track of how much has been read into response
            int offset = 0;
            while (true)
            {
                // read from stream until we reach a newline character
                int bytesRead = await this.Port.BaseStream.ReadAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);

                // No data was available? Shouldn't happen, but just in case.
                if (bytesRead == 0)
                    throw new Exception();

                // The logged text covers only the newly read bytes, so a message that arrives in
                // pieces is logged as several lines.
                Console.WriteLine(
                   ToLiteral($"Read from     AIS: {Encoding.UTF8.GetString(buffer, offset, bytesRead)}"));

                offset += bytesRead;
                // Only the bytes from this read are searched, from offset - bytesRead for
                // bytesRead bytes, so earlier chunks are not scanned again.
                var end = Array.IndexOf(buffer, (byte)this.Port.NewLine[0], offset - bytesRead, bytesRead);

                // if a newline character arrived, we're done reading the message
                if (end >= 0)
                    return Encoding.UTF8.GetString(buffer, 0, end);
            }
        }
        
        /// <summary>
        /// Builds a side code, a location code, a status word and the terminator. Right maps to "p"
        /// and left to "d", front to "f" and rear to "r". For example, isRight=true, isFront=false
        /// and passed=true produce "prpass\r".
        /// </summary>
        public async Task SendDoorResultAsync(bool isRight, bool isFront, bool passed)
        {
            var side = isRight ? "p" : "d";
            var location = isFront ? "f" : "r";
            var status = passed ? "pass" : "fail";
            var data = Encoding.UTF8.GetBytes($"{side}{location}{status}{this.Port.NewLine}");
            await this.Port.BaseStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            Console.WriteLine(ToLiteral($"Writing to    AIS: {$"{side}{location}{status}{this.Port.NewLine}"}"));
        }
        /// <summary>
        /// Renders the string with the C# CodeDom provider, so control characters such as the
        /// carriage return show as "\r" in the log instead of moving the cursor. A new provider is
        /// created on each call.
        /// </summary>
        private static string ToLiteral(string source)
        {
            using (StringWriter stringwriter = new System.IO.StringWriter())
            {
                using (var provider = CodeDomProvider.CreateProvider("CSharp"))
                {
                    provider.GenerateCodeFromExpression(new CodePrimitiveExpression(source), stringwriter, null);
                    return stringwriter.ToString();
                }
            }
        }
    }

}
