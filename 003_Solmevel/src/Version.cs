/*
 * A four-part version number stored as 16-bit Major, Minor, Build and Revision values. It can be
 * built from two packed 32-bit words, one 64-bit word, four parts or a System.Version. The
 * operators and object overloads route equality and ordering through the explicit interface
 * methods. The V1 to V4 format codes choose how many leading parts the text shows.
 */
namespace Solmevel {
	using System;
	
	[Serializable]
	public struct Version : IComparable, IComparable<Version>, IEquatable<Version>, IFormattable {
		ushort prvMinor , prvMajor, prvRevision, prvBuild;
		/// <summary>
		/// The casts are needed because Equals(Version) and CompareTo(Version) are explicit
		/// interface implementations and can't be called on the struct directly.
		/// </summary>
		public static bool operator ==( Version v1, Version v2 ) {
			return( ( (IEquatable<Version>)v1 ).Equals( v2 ) );
		}
		public static bool operator !=( Version v1, Version v2 ) {
			return( !( (IEquatable<Version>)v1 ).Equals( v2 ) );
		}
		public static bool operator <( Version v1, Version v2 ) {
			return( ( (IComparable<Version>)v1 ).CompareTo( v2 ) < 0 );
		}
		public static bool operator >( Version v1, Version v2 ) {
			return( ( (IComparable<Version>)v1 ).CompareTo( v2 ) > 0 );
		}
		public static bool operator <=( Version v1, Version v2 ) {
			return( ( (IComparable<Version>)v1 ).CompareTo( v2 ) <= 0 );
		}
		public static bool operator >=( Version v1, Version v2 ) {
			return( ( (IComparable<Version>)v1 ).CompareTo( v2 ) >= 0 );
		}
		public Version( uint high, uint low ) {
			// The upper 16 bits of high become Major and the lower 16 become Minor; in low, the
			// upper half is Build and the lower is Revision. For example, high 0x00010002 gives
			// Major 1, Minor 2.
			this.prvMajor = (ushort)( ( high & 0xFFFF0000 ) >> 16 );
			this.prvMinor = (ushort)( high & 0x0000FFFF );
			this.prvBuild = (ushort)( ( low & 0xFFFF0000 ) >> 16 );
			this.prvRevision = (ushort)( low & 0x0000FFFF );
		}
		public Version( ulong binary ) {
			// This takes the parts from one 64-bit value in the order Minor, Major, Revision,
			// Build, from the top 16 bits down.
			this.prvMinor = (ushort)( ( binary & 0xFFFF000000000000 ) >> 48 );
			this.prvMajor = (ushort)( ( binary & 0x0000FFFF00000000 ) >> 32 );
			this.prvRevision = (ushort)( ( binary & 0x00000000FFFF0000 ) >> 16 );
			this.prvBuild = (ushort)( binary & 0x000000000000FFFF );
		}
		public Version( ushort major, ushort minor, ushort build, ushort revision ) {
			this.prvMajor = major;
			this.prvMinor = minor;
			this.prvBuild = build;
			this.prvRevision = revision;
		}
		/// <summary>
		/// Each int part is cast to ushort, so in an unchecked context an undefined Build or
		/// Revision, which System.Version reports as -1, becomes 65535.
		/// </summary>
		public Version( System.Version versionClass ) {
			this.prvMajor = (ushort)versionClass.Major;
			this.prvMinor = (ushort)versionClass.Minor;
			this.prvBuild = (ushort)versionClass.Build;
			this.prvRevision = (ushort)versionClass.Revision;
		}
		public ushort Revision { get { return this.prvRevision; } }
		public ushort Build { get { return this.prvBuild; } }
		public ushort Minor { get { return this.prvMinor; } }
		public ushort Major { get { return this.prvMajor; } }
		/// <summary>
		/// Packs Major above Minor, matching the two-word constructor: Major 1, Minor 2 gives
		/// 0x00010002.
		/// </summary>
		public uint HighDoubleWord { get { return (uint)( this.prvMajor << 16 | this.prvMinor ); } }
		public uint LowDoubleWord { get { return (uint)( this.prvBuild << 16 | this.prvRevision ); } }
		public override string ToString() {
			return( String.Format( "{0}.{1}.{2}.{3}", this.prvMajor, this.prvMinor, this.prvBuild, this.prvRevision ) );
		}
		/// <summary>
		/// A boxed Version is compared part by part; null or any other type gives false.
		/// </summary>
		public override bool Equals( Object obj ) {
			if( obj == null ) return( false );
			if( obj is Version ) {
				Version ver = (Version)obj;
				return( this.prvMajor == ver.prvMajor && this.prvMinor == ver.prvMinor && this.prvBuild == ver.prvBuild && this.prvRevision == ver.prvRevision );
			}
			return( false );
		}
		public override int GetHashCode() {
			return( base.GetHashCode() );
		}
		/// <summary>
		/// Null ranks below every Version, so 1 is returned; an object of another type throws
		/// ArgumentException.
		/// </summary>
		int IComparable.CompareTo( Object obj ) {
			if( obj == null ) return( 1 );
			if( obj is Version == false ) throw new ArgumentException( "Obj must be Solmevel.Version" );
			return( ( (IComparable<Version>)this ).CompareTo( (Version)obj ) );
		}
		int IComparable<Version>.CompareTo( Version other ) {
			return( 
				this.prvMajor == other.prvMajor ?
				( this.prvMinor == other.prvMinor ?
				( this.prvBuild == other.prvBuild ?
				this.prvRevision.CompareTo( other.prvRevision ) :
				this.prvBuild.CompareTo( other.prvBuild ) ) :
				this.prvMinor.CompareTo( other.prvMinor ) ) :
				this.prvMajor.CompareTo( other.prvMajor ) );
		}
		bool IEquatable<Version>.Equals( Version other ) {
			return( this.prvMajor == other.prvMajor && this.prvMinor == other.prvMinor && this.prvBuild == other.prvBuild && this.prvRevision == other.prvRevision );
		}
		/// <summary>
		/// With neither a format nor a provider, the four-part text is returned. A null or empty
		/// format with a provider that has no custom formatter comes back here and gives the same
		/// text.
		/// </summary>
		public String ToString( String format, IFormatProvider formatProvider ) {
			if( String.IsNullOrEmpty( format ) && formatProvider == null ) return( ToString() );
			if( formatProvider == null ) {
				if( format == "V1" ) return( this.prvMajor.ToString() );
				if( format == "V2" ) return( String.Format( "{0}.{1}", this.prvMajor, this.prvMinor ) );
				if( format == "V3" ) return( String.Format( "{0}.{1}.{2}", this.prvMajor, this.prvMinor, this.prvBuild ) );
				if( format == "V4" ) return( String.Format( "{0}.{1}.{2}.{3}", this.prvMajor, this.prvMinor, this.prvBuild, this.prvRevision ) );
				throw new FormatException();
			}
			// A provider that offers an ICustomFormatter formats the whole value; otherwise the
			// provider is dropped and the V codes apply.
			ICustomFormatter customI = formatProvider.GetFormat( typeof( ICustomFormatter ) ) as ICustomFormatter;
			if( customI != null ) return( customI.Format( format, this, formatProvider ) );
			return( ToString( format, null ) );
		}
	}
}
