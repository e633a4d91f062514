/*
 * Describes a database server by machine, instance and version, kept in the DataEntity value
 * store, and formats it either as a display label or as a server name for connecting.
 */
namespace Minolin.Face.Socket
{
	using System;

	using Solmevel;

	[Serializable]
	public class DatabaseServer : DataEntity
	{
		#region Public Properties

		public string MachineName
		{
			get { return GetValue<string>("MachineName"); }
			set { SetValue<string>("MachineName", value); }
		}

		public string InstanceName
		{
			get { return GetValue<string>("InstanceName"); }
			set { SetValue<string>("InstanceName", value); }
		}

		public string Version
		{
			get { return GetValue<string>("Version"); }
			set { SetValue<string>("Version", value); }
		}

		/// <summary>
		/// Joins the parts as Machine.Instance(Version): MachineName "HOST", InstanceName "INST"
		/// and Version "V" give "HOST.INST(V)"; with an empty instance the result is "HOST(V)".
		/// </summary>
		public string FullText
		{
			get
			{
				string parameter = MachineName;
				if (!string.IsNullOrEmpty(this.InstanceName))
				{
					parameter = parameter + "." + this.InstanceName;
				}
				parameter = parameter + "(" + this.Version + ")";
				return parameter;
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// The server name to connect to, such as "HOST\\INST"; the instance part is left out when
		/// InstanceName is empty.
		/// </summary>
		public override string ToString()
		{
			string parameter = MachineName;
			if (!string.IsNullOrEmpty(this.InstanceName))
			{
				parameter = parameter + "\\" + this.InstanceName;
			}
			return parameter;
		}

		protected override DataEntity CreateInstance()
		{
			return new DatabaseServer();
		}

		#endregion
	}
}
