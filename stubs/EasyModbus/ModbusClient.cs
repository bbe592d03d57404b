// Stand-in for the EasyModbusTCP package (EasyModbus.ModbusClient), which NuGet does not serve here.
// Only the members DORVOLOR calls. Real Modbus: TCP (MBAP header) or RTU over a serial port (CRC-16),
// functions 3 (read holding registers), 4 (read input registers) and 6 (write single register).
// An exception response throws; registers come back as signed 16-bit values.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace EasyModbus
{
    public class ModbusClient
    {
        private TcpClient tcpClient;
        private NetworkStream stream;
        private System.IO.Ports.SerialPort serialPort;
        private ushort transactionId;

        public string IPAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 502;
        public string SerialPort { get; set; }          // COM port name; null means Modbus TCP
        public int Baudrate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.Even;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public byte UnitIdentifier { get; set; } = 1;
        public int ConnectionTimeout { get; set; } = 1000; // ms

        public bool Connected => serialPort != null ? serialPort.IsOpen : tcpClient != null && tcpClient.Connected;

        public void Connect()
        {
            Disconnect();
            if (SerialPort != null)
            {
                serialPort = new System.IO.Ports.SerialPort(SerialPort, Baudrate, Parity, DataBits, StopBits)
                {
                    ReadTimeout = ConnectionTimeout,
                    WriteTimeout = ConnectionTimeout
                };
                serialPort.Open();
                return;
            }
            tcpClient = new TcpClient();
            bool done;
            try { done = tcpClient.ConnectAsync(IPAddress, Port).Wait(ConnectionTimeout); }
            catch (AggregateException ex) { Disconnect(); throw ex.InnerException; }
            if (!done)
            {
                Disconnect();
                throw new TimeoutException("Connection to " + IPAddress + ":" + Port + " timed out");
            }
            tcpClient.ReceiveTimeout = ConnectionTimeout;
            tcpClient.SendTimeout = ConnectionTimeout;
            stream = tcpClient.GetStream();
        }

        public void Disconnect()
        {
            stream?.Dispose();
            tcpClient?.Close();
            serialPort?.Close();
            stream = null;
            tcpClient = null;
            serialPort = null;
        }

        public int[] ReadHoldingRegisters(int startingAddress, int quantity) => ReadRegisters(3, startingAddress, quantity);

        public int[] ReadInputRegisters(int startingAddress, int quantity) => ReadRegisters(4, startingAddress, quantity);

        public void WriteSingleRegister(int startingAddress, int value) => Request(6, startingAddress, value, 4);

        private int[] ReadRegisters(byte function, int startingAddress, int quantity)
        {
            byte[] data = Request(function, startingAddress, quantity, 1 + 2 * quantity);
            var registers = new int[quantity];
            for (int i = 0; i < quantity; i++)
                registers[i] = (short)((data[1 + 2 * i] << 8) | data[2 + 2 * i]);
            return registers;
        }

        // Sends function + two 16-bit words; returns the response data after the function code.
        private byte[] Request(byte function, int word1, int word2, int dataLength)
        {
            // This stub throws InvalidOperationException when not connected, while EasyModbus
            // throws its own ConnectionException from EasyModbus.Exceptions.
            if (!Connected) throw new InvalidOperationException("Modbus is not connected");
            byte[] pdu = { function, (byte)(word1 >> 8), (byte)word1, (byte)(word2 >> 8), (byte)word2 };
            byte[] reply = serialPort != null ? ExchangeRtu(pdu, dataLength) : ExchangeTcp(pdu, dataLength);
            // Every exception response and CRC failure here is a plain IOException, while
            // EasyModbus raises typed exceptions such as FunctionCodeNotSupportedException or
            // CRCCheckFailedException, so handlers written for those types catch nothing from this
            // stub.
            if ((reply[0] & 0x80) != 0)
                throw new IOException("Modbus exception code " + reply[1] + " (function " + function + ")");
            if (reply[0] != function) throw new IOException("Unexpected Modbus function " + reply[0]);
            var data = new byte[reply.Length - 1];
            Array.Copy(reply, 1, data, 0, data.Length);
            return data;
        }

        private byte[] ExchangeTcp(byte[] pdu, int dataLength)
        {
            transactionId++;
            var frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(transactionId >> 8); frame[1] = (byte)transactionId;
            frame[4] = (byte)((pdu.Length + 1) >> 8); frame[5] = (byte)(pdu.Length + 1);
            frame[6] = UnitIdentifier;
            pdu.CopyTo(frame, 7);
            stream.Write(frame, 0, frame.Length);

            byte[] header = ReadExactly(stream.Read, 7);
            int length = (header[4] << 8) | header[5];
            return ReadExactly(stream.Read, length - 1); // function code and data
        }

        private byte[] ExchangeRtu(byte[] pdu, int dataLength)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = UnitIdentifier;
            pdu.CopyTo(frame, 1);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc; frame[frame.Length - 1] = (byte)(crc >> 8);
            serialPort.DiscardInBuffer();
            serialPort.Write(frame, 0, frame.Length);

            byte[] head = ReadExactly(serialPort.Read, 3); // unit, function, first data byte
            int rest = (head[1] & 0x80) != 0 ? 2 : dataLength + 1; // exception: code + CRC
            byte[] tail = ReadExactly(serialPort.Read, rest);
            var reply = new byte[3 + rest];
            head.CopyTo(reply, 0); tail.CopyTo(reply, 3);
            ushort got = (ushort)(reply[reply.Length - 2] | (reply[reply.Length - 1] << 8));
            if (got != Crc16(reply, reply.Length - 2)) throw new IOException("Modbus RTU CRC error");
            var answer = new byte[reply.Length - 3];
            Array.Copy(reply, 1, answer, 0, answer.Length);
            return answer;
        }

        private static byte[] ReadExactly(Func<byte[], int, int, int> read, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = read(buffer, got, count - got);
                if (n <= 0) throw new IOException("Modbus connection closed");
                got += n;
            }
            return buffer;
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
