/*
 * Declares the data passed to and from the face service: a device's connection state, a per-device
 * state record, and one attendance log entry. AttendanceLog keeps each value in the DataEntity
 * value store under a string key equal to the property name, so changing a key string stops a
 * property from finding values stored under the old key.
 */
using System;
using System.Runtime.Serialization;

using Solmevel;

namespace Minolin.Face.Socket
{
	[DataContract(Namespace = "http://www.vendor.example/faceservice/definition")]
	public enum ConnectionState
	{
		[EnumMember]
		Unknown,

		[EnumMember]
		Disconnected,

		[EnumMember]
		Connecting,

		[EnumMember]
		Connected,

		[EnumMember]
		IncorrectPassword
	}

	[DataContract(Namespace = "http://www.vendor.example/faceservice/entities")]
	public class DeviceStateInfo
	{
		[DataMember]
		public int DeviceID;

		[DataMember]
		public ConnectionState ConnectionState;

		[DataMember]
		public IPv4 IPAddress;
	}

	#region Definition

	[Serializable]
	[DataContract(Namespace = "http://www.vendor.example/faceservice/entities")]
	[KnownType(typeof(VerifyMode))]
	[KnownType(typeof(InOutMode))]
	public class AttendanceLog : DataEntity
	{
		#region Public Properties

		public int DeviceID
		{
			get { return GetValue<int>("DeviceID"); }
			set { SetValue<int>("DeviceID", value); }
		}

		public long UserID
		{
			get { return GetValue<long>("UserID"); }
			set { SetValue<long>("UserID", value); }
		}

		public VerifyMode VerifyMode
		{
			get { return GetValue<VerifyMode>("VerifyMode"); }
			set { SetValue<VerifyMode>("VerifyMode", value); }
		}

		public InOutMode InOutMode
		{
			get { return GetValue<InOutMode>("InOutMode"); }
			set { SetValue<InOutMode>("InOutMode", value); }
		}

		public DateTime DateTime
		{
			get { return GetValue<DateTime>("DateTime"); }
			set { SetValue<DateTime>("DateTime", value); }
		}

		public bool IsChecked
		{
			get { return GetValue<bool>("IsChecked"); }
			set { SetValue<bool>("IsChecked", value); }
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Lets the DataEntity base produce an AttendanceLog, not a plain DataEntity, when it needs
		/// a new instance of this type.
		/// </summary>
		protected override DataEntity CreateInstance()
		{
			return new AttendanceLog();
		}

		#endregion
	}
	#endregion
}
