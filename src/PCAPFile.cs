/*
 * Reads and writes libpcap capture files, turning each record into a Packet in a PacketDump and
 * back. DoReadFile opens the file and has ReadHeader consume the global header and set the
 * byte-order flag. It then calls ReadPacket for each record until the stream ends, and CanRead
 * reuses this path but stops after one packet. SaveFile writes a fixed header and then each packet
 * by id, in BinaryWriter's little-endian order. Read and write failures are printed to the console
 * and returned as null or false.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace LayerView
{
	/// <summary>
	/// Class to read and write PCAP files
	/// </summary>
	public class PCAPFile
	{
		/// <summary>
		/// Set by ReadHeader when the magic number reads byte-reversed; every later SwapEndian call
		/// on this instance depends on it, so the header must be read before any packet.
		/// </summary>
		bool m_bSwapEndian = false;
		string m_filename;

		public PCAPFile(string filename)
		{
			m_filename = filename;
		}
		
		public bool CanRead()
		{
			return DoReadFile(true, false) != null;
		}

		public PacketDump ReadFile(bool bAllowRDNS)
		{
			return DoReadFile(false, bAllowRDNS);
		}

		/// <summary>
		/// Try to read a packet dump from this file
		/// </summary>
		PacketDump DoReadFile(bool bAsCheck, bool bAllowRDNS)
		{
			Stream inStream = null;

			try
			{
				PacketDump dump = new PacketDump(null);
				dump.PermitRDNS = bAllowRDNS;
				inStream = new FileStream(m_filename, FileMode.Open, FileAccess.Read);
				ReadHeader(inStream);
				int nPackets = 0;
				// In check mode the loop stops once one packet has parsed, so a non-null result
				// means the header and first record could be read.
				while(inStream.Position < inStream.Length && (!bAsCheck || nPackets == 0))
				{
					Packet p = ReadPacket(inStream, dump);
					if(!bAsCheck)
						dump.AddPacket(p);
					nPackets++;
				}
				return dump;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				Console.WriteLine(e.StackTrace);
				/* Failure */
				return null;
			}
			finally
			{
				try
				{
					inStream.Close();
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// Skip the pcap header
		/// </summary>
		void ReadHeader(Stream input)
		{
			BinaryReader bin = new BinaryReader(input);
			uint nMagic = bin.ReadUInt32();
			m_bSwapEndian = nMagic == 0xD4C3B2A1;
			SwapEndian(bin.ReadUInt16());
			SwapEndian(bin.ReadUInt16());
			SwapEndian(bin.ReadInt32());
			SwapEndian(bin.ReadUInt32());
			SwapEndian(bin.ReadUInt32());
			SwapEndian(bin.ReadUInt32());
		}

		/// <summary>
		/// Read the next packet from the specified stream
		/// </summary>
		Packet ReadPacket(Stream input, PacketDump dump)
		{
			BinaryReader bin = new BinaryReader(input);
			uint nSec = SwapEndian(bin.ReadUInt32());
			uint nUSec = SwapEndian(bin.ReadUInt32());
			uint nPacketLen = SwapEndian(bin.ReadUInt32());
			SwapEndian(bin.ReadUInt32());  /* ActualLength */
			// Only the captured length sizes the data buffer; the original length is read just to
			// advance past it and is then dropped.
			byte [] data = bin.ReadBytes((int)nPacketLen);
			/* Convert nSec * 1000000 + nUSec -> microsecs */
			return new Packet(dump, 
				data, 
				(ulong)nSec * 1000000 + (ulong)nUSec);
		}

		public bool SaveFile(PacketDump dump)
		{
			Stream outStream = null;
			try
			{
				outStream = new FileStream(m_filename, FileMode.Create);

				BinaryWriter bin = new BinaryWriter(outStream);
				if(!WriteHeader(bin))
					return false;
				uint i;
				// Ids run from minimum to maximum inclusive, and the first failed write ends the
				// save with false.
				for(i = dump.GetMinimumPacketId(); i <= dump.GetMaximumPacketId(); i++)
				{
					if(!WritePacket(bin, dump.GetPacket(i)))
						return false;
				}
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				Console.WriteLine(e.StackTrace);
				/* Failure */
				return false;
			}
			finally
			{
				try
				{
					outStream.Close();
				}
				catch(Exception)
				{
				}
			}
		}

		bool WriteHeader(BinaryWriter bin)
		{
			bin.Write(0xA1B2C3D4);	// Magic Number
			bin.Write((ushort)2);	// Major Version (2)
			bin.Write((ushort)4);	// Minor Version (4)
			bin.Write(0);		// Time Zone
			bin.Write((uint)0);		// Timestamp precision
			bin.Write((uint)65535);	// Max packet length
			bin.Write((uint)1);		// Link type
			return true;
		}

		bool WritePacket(BinaryWriter bin, Packet p)
		{
			ulong ullTime = p.Time;
			// Time is held in microseconds; for example, 1500000 is written as 1 second and 500000
			// microseconds.
			bin.Write((uint)(ullTime / 1000000));
			bin.Write((uint)(ullTime % 1000000));
			/* Original and saved length: */
			bin.Write((uint)p.Contents.Length);
			bin.Write((uint)p.Contents.Length);
			/* Data: */
			bin.Write(p.Contents);
			return true;
		}

		uint SwapEndian(uint n)
		{
			if(!m_bSwapEndian)
				return n;
			uint ret = 0;
			int i;
			// Reverses the byte order; for 0x11223344 the loop builds 0x44, 0x4433, 0x443322 and
			// then 0x44332211.
			for(i = 0; i < 4; i++)
			{
				ret <<= 8;
				ret |= ((n >> (i * 8)) & 255);
			}
			return ret;
		}

		int SwapEndian(int n)
		{
			if(!m_bSwapEndian)
				return n;
			int ret = 0;
			int i;
			for(i = 0; i < 4; i++)
			{
				ret <<= 8;
				ret |= ((n >> (i * 8)) & 255);
			}
			return ret;
		}

		ushort SwapEndian(ushort n)
		{
			if(!m_bSwapEndian)
				return n;
			return (ushort)(((n << 8) & 0xff00) | ((n >> 8) & 255));
		}
	}
}
