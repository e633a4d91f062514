/*
 * Tuples of two, three or four typed items, built either directly or through the static Create
 * overloads of the non-generic Multi base, which infer the type arguments. Items are stored only
 * by the constructor and exposed through read-only properties. Tuples compare by value: == and !=
 * settle nulls by reference and then defer to Equals(object), which applies the default equality
 * comparer item by item. Hash codes AND the items' hashes together, so equal tuples always hash
 * alike. The base exposes only Size, so code holding a Multi of unknown arity can learn how many
 * items it carries.
 */
namespace Solmevel {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Common base, so tuples of different arity can share one variable type; Size is 2, 3 or 4 in
	/// the shown subclasses.
	/// </summary>
	public abstract class Multi {
		public abstract int Size { get; }

		/// <summary>
		/// The type arguments are inferred from the arguments, so Multi.Create(1, "a") yields a
		/// Multi&lt;int, string&gt; without naming the types.
		/// </summary>
		public static Multi<T1, T2> Create<T1, T2>(T1 item1, T2 item2) {
			return new Multi<T1, T2>(item1, item2);
		}

		public static Multi<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3) {
			return new Multi<T1, T2, T3>(item1, item2, item3);
		}

		public static Multi<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4) {
			return new Multi<T1, T2, T3, T4>(item1, item2, item3, item4);
		}
	}	

	/// <summary>
	/// Equality and hashing depend only on Item1 and Item2, not on reference identity.
	/// </summary>
	public class Multi<T1, T2> : Multi, IEquatable<Multi<T1, T2>> {
		/// <summary>
		/// Assigned only by the constructor; no shown member writes it afterwards.
		/// </summary>
		private T1 prvItem1;
		public T1 Item1 {
			get {
				return this.prvItem1;
			}
		}

		private T2 prvItem2;
		public T2 Item2 {
			get {
				return this.prvItem2;
			}
		}
		
		/// <summary>
		/// A null left is unequal only to a non-null right. Otherwise the result is the negation of
		/// left.Equals(right), which returns true for a null right.
		/// </summary>
		public static bool operator != (Multi<T1, T2> left, Multi<T1, T2> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null) == false;
			} else {
				return left.Equals(right) == false;
			}
		}

		/// <summary>
		/// Left is tested for null first so Equals is never called on a null reference. A non-null
		/// left goes to Equals(object), because the IEquatable overload is implemented explicitly
		/// and cannot be reached through the class type.
		/// </summary>
		public static bool operator == (Multi<T1, T2> left, Multi<T1, T2> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null);
			} else {
				return left.Equals(right);
			}
		}

		public Multi(T1 item1, T2 item2) {
			this.prvItem1 = item1;
			this.prvItem2 = item2;
		}

		public override bool Equals(object obj) {
			// The type test fails for null and for tuples of another arity or other type
			// arguments, so those are never equal.
			if (obj is Multi<T1, T2>) {
				var s = (Multi<T1, T2>)obj;
				// EqualityComparer<T>.Default uses IEquatable<T> where the item type has it, and
				// treats two null items as equal.
				return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, s.prvItem1) &&
					   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, s.prvItem2);
			} else {
				return false;
			}
		}

		public override int GetHashCode() {
			// A null item contributes int.MaxValue, which has every bit set except the sign bit,
			// so it leaves the other hash's low bits unchanged. Example: hashes 12 (1100) and 10
			// (1010) give 12 & 10 = 8 (1000).
			var hash1 = this.prvItem1 == null ? int.MaxValue : EqualityComparer<T1>.Default.GetHashCode(this.prvItem1);
			var hash2 = this.prvItem2 == null ? int.MaxValue : EqualityComparer<T2>.Default.GetHashCode(this.prvItem2);
			return hash1 & hash2;
		}

		/// <summary>
		/// Reached only through an IEquatable&lt;Multi&lt;T1, T2&gt;&gt; reference, such as from
		/// generic collections. It compares the same items as Equals(object), but without the type
		/// test.
		/// </summary>
		bool IEquatable<Multi<T1, T2>>.Equals(Multi<T1, T2> other) {
			return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, other.prvItem1) &&
				   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, other.prvItem2);
		}

		/// <summary>
		/// Constant arity of this class, readable through the base type.
		/// </summary>
		public override int Size { get { return 2; } }
	}

	/// <summary>
	/// Same rules as the two-item tuple, with Item3 added to equality and hashing.
	/// </summary>
	public class Multi<T1, T2, T3> : Multi, IEquatable<Multi<T1, T2, T3>> {
		private T1 prvItem1;
		public T1 Item1 {
			get {
				return this.prvItem1;
			}
		}

		private T2 prvItem2;
		public T2 Item2 {
			get {
				return this.prvItem2;
			}
		}

		private T3 prvItem3;
		public T3 Item3 {
			get {
				return this.prvItem3;
			}
		}

		public static bool operator != (Multi<T1, T2, T3> left, Multi<T1, T2, T3> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null) == false;
			} else {
				return left.Equals(right) == false;
			}
		}

		/// <summary>
		/// A null left equals only a null right; otherwise the check goes to Equals(object).
		/// </summary>
		public static bool operator == (Multi<T1, T2, T3> left, Multi<T1, T2, T3> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null);
			} else {
				return left.Equals(right);
			}
		}

		public Multi(T1 item1, T2 item2, T3 item3) {
			this.prvItem1 = item1;
			this.prvItem2 = item2;
			this.prvItem3 = item3;
		}

		public override bool Equals(object obj) {
			if (obj is Multi<T1, T2, T3>) {
				var s = (Multi<T1, T2, T3>)obj;
				return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, s.prvItem1) &&
					   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, s.prvItem2) &&
					   System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.prvItem3, s.prvItem3);
			} else {
				return false;
			}
		}

		public override int GetHashCode() {
			// Each null item maps to int.MaxValue before the three hashes are ANDed.
			var hash1 = this.prvItem1 == null ? int.MaxValue : EqualityComparer<T1>.Default.GetHashCode(this.prvItem1);
			var hash2 = this.prvItem2 == null ? int.MaxValue : EqualityComparer<T2>.Default.GetHashCode(this.prvItem2);
			var hash3 = this.prvItem3 == null ? int.MaxValue : EqualityComparer<T3>.Default.GetHashCode(this.prvItem3);
			return hash1 & hash2 & hash3;
		}

		bool IEquatable<Multi<T1, T2, T3>>.Equals(Multi<T1, T2, T3> other) {
			return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, other.prvItem1) &&
				   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, other.prvItem2) &&
				   System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.prvItem3, other.prvItem3);
		}

		public override int Size { get { return 3; } }
	}

	/// <summary>
	/// All four items take part in Equals and GetHashCode.
	/// </summary>
	public class Multi<T1, T2, T3, T4> : Multi, IEquatable<Multi<T1, T2, T3, T4>> {
		private T1 prvItem1;
		public T1 Item1 {
			get {
				return this.prvItem1;
			}
		}

		private T2 prvItem2;
		public T2 Item2 {
			get {
				return this.prvItem2;
			}
		}

		private T3 prvItem3;
		public T3 Item3 {
			get {
				return this.prvItem3;
			}
		}

		private T4 prvItem4;
		public T4 Item4 {
			get {
				return this.prvItem4;
			}
		}

		public static bool operator != (Multi<T1, T2, T3, T4> left, Multi<T1, T2, T3, T4> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null) == false;
			} else {
				return left.Equals(right) == false;
			}
		}

		public static bool operator == (Multi<T1, T2, T3, T4> left, Multi<T1, T2, T3, T4> right) {
			if (Object.ReferenceEquals(left, null)) {
				return Object.ReferenceEquals(right, null);
			} else {
				return left.Equals(right);
			}
		}

		public Multi(T1 item1, T2 item2, T3 item3, T4 item4) {
			this.prvItem1 = item1;
			this.prvItem2 = item2;
			this.prvItem3 = item3;
			this.prvItem4 = item4;
		}

		public override bool Equals(object obj) {
			// Equals another instance only if it has exactly the same four type arguments.
			if (obj is Multi<T1, T2, T3, T4>) {
				var s = (Multi<T1, T2, T3, T4>)obj;
				return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, s.prvItem1) &&
					   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, s.prvItem2) &&
					   System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.prvItem3, s.prvItem3) &&
					   System.Collections.Generic.EqualityComparer<T4>.Default.Equals(this.prvItem4, s.prvItem4);
			} else {
				return false;
			}
		}

		public override int GetHashCode() {
			var hash1 = this.prvItem1 == null ? int.MaxValue : EqualityComparer<T1>.Default.GetHashCode(this.prvItem1);
			var hash2 = this.prvItem2 == null ? int.MaxValue : EqualityComparer<T2>.Default.GetHashCode(this.prvItem2);
			var hash3 = this.prvItem3 == null ? int.MaxValue : EqualityComparer<T3>.Default.GetHashCode(this.prvItem3);
			var hash4 = this.prvItem4 == null ? int.MaxValue : EqualityComparer<T4>.Default.GetHashCode(this.prvItem4);
			// Each further AND can only clear bits, never set them.
			return hash1 & hash2 & hash3 & hash4;
		}

		bool IEquatable<Multi<T1, T2, T3, T4>>.Equals(Multi<T1, T2, T3, T4> other) {
			return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.prvItem1, other.prvItem1) &&
				   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.prvItem2, other.prvItem2) &&
				   System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.prvItem3, other.prvItem3) &&
				   System.Collections.Generic.EqualityComparer<T4>.Default.Equals(this.prvItem4, other.prvItem4);
		}

		public override int Size { get { return 4; } }
	}
}
