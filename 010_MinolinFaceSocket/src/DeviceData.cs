/*
 * Holds the settings and live status of one device as a DataEntity, and every property reads and
 * writes through the base GetValue and SetValue calls keyed by a string equal to the property
 * name. Connection fields (ID, name, password, port, IPv4 address) sit beside status fields such
 * as ConnectionState, Operation, Progress and the WPF Visibility InProgress.
 */
using System;
using Solmevel;
using System.Windows;

namespace Minolin.Face.Socket
	{
	[Serializable]
	public class DeviceData : DataEntity
		{
		/// <summary>
		/// A new instance starts with port 4370 and InProgress Collapsed, which hides an element
		/// and removes it from layout until the value is set to Visible.
		/// </summary>
		public DeviceData()
			{
			this.Port = 4370;
			this.InProgress = Visibility.Collapsed;
			}

		#region Properties

		public int DeviceID
			{
			get { return this.GetValue<int>("DeviceID"); }
			set { this.SetValue<int>("DeviceID", value); }
			}

		public String Name
			{
			get { return this.GetValue<String>("Name"); }
			set { this.SetValue<String>("Name", value); }
			}

		public int? Password
			{
			get { return this.GetValue<int?>("Password"); }
			set { this.SetValue<int?>("Password", value); }
			}

		public ushort? Port
			{
			get { return this.GetValue<ushort?>("Port"); }
			set { this.SetValue<ushort?>("Port", value); }
			}

		public IPv4? IPAddress
			{
			get { return this.GetValue<IPv4?>("IPAddress"); }
			set { this.SetValue<IPv4?>("IPAddress", value); }
			}

		public ConnectionState ConnectionState
			{
			get { return this.GetValue<ConnectionState>("ConnectionState"); }
			set { this.SetValue<ConnectionState>("ConnectionState", value); }
			}

		public string Operation
			{
			get { return this.GetValue<string>("Operation"); }
			set { this.SetValue<string>("Operation", value); }
			}

		public double Progress
			{
			get { return this.GetValue<double>("Progress"); }
			set { this.SetValue<double>("Progress", value); }
			}

		public Visibility InProgress
			{
			get { return this.GetValue<Visibility>("InProgress"); }
			set { this.SetValue<Visibility>("InProgress", value); }
			}
		#endregion

		/// <summary>
		/// Returns a blank DeviceData, not a copy of this one, so the constructor defaults above
		/// apply to it.
		/// </summary>
		protected override DataEntity CreateInstance()
			{
			return new DeviceData();
			}
		}
	}
