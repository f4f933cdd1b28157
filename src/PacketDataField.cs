using System;

namespace LayerView
{
	/// <summary>
	/// Stores a static (but potentially abstract) representation of a data field within a packet.
	/// For a specific instance in a specific packet, see PacketDataValue.
	/// </summary>
	public class PacketDataField
	{
		public static readonly uint DATATYPE_STRING = 0;
		public static readonly uint DATATYPE_NUMBER = 1;
		public static readonly uint DATATYPE_BYTEARRAY = 2;

		private string m_iname;
		private string m_displayName;
		private string m_description;
		private UInt32 m_dataType;

		public PacketDataField(string iname, string displayName, UInt32 dataType)
			: this(iname, displayName, dataType, null)
			{
		}

		public PacketDataField(string iname, string displayName, UInt32 dataType, string description)
		{
			m_iname = iname;
			m_displayName = displayName;
			m_dataType = dataType;
			m_description = description;
		}

		public string IName
		{
			get { return m_iname; }
		}

		public string DisplayName
		{
			get { return m_displayName; }
		}

		/// <summary>
		/// Returns one of the DATATYPE_ values, indicating whether this field holds text, a number or byte array.
		/// </summary>
		public UInt32 DataType
		{
			get { return m_dataType; }
		}

		public string Description
		{
			get { return m_description; }
		}

		/**
		 * Two PacketDataField objects are equal if they have the same names and data type.
		 */
		public override bool Equals(object obj)
		{
			if (!(obj is PacketDataField))
			{
				return false;
			}
			PacketDataField fld = (PacketDataField)obj;
			return LayerUtilities.Equals(fld.m_displayName, m_displayName) && (fld.m_dataType == m_dataType) && LayerUtilities.Equals(fld.m_iname, m_iname);
		}

		/**
		 * Returns the combined hashcode of the names and data type.
		 */
		public override int GetHashCode()
		{
			return m_displayName.GetHashCode() ^ m_dataType.GetHashCode() ^ m_iname.GetHashCode();
		}
	}
}
