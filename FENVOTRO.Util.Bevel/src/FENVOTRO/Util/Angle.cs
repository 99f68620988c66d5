/*
 * Stores an angle as a double count of degrees, converts to radians on demand, and gives it
 * ordering, equality and arithmetic. Equals and all six relational operators go through CompareTo
 * on the degree value, so they always agree with each other, including double's rule that NaN
 * equals NaN and sorts below every number. Arithmetic never wraps, and Wrapped brings a finite
 * value into [0, 360) only when asked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace FENVOTRO.Util
{
    [DebuggerDisplay("{_degrees}°")]
    public struct Angle : IEquatable<Angle>, IComparable<Angle>
    {
        private double _degrees;
        private Angle(double degrees)
        {
            _degrees = degrees;
        }

        public static readonly Angle Zero    = Angle.Deg( 0 );
        public static readonly Angle Full    = Angle.Deg( 360 );
        public static readonly Angle Half    = Angle.Deg( 180 );
        public static readonly Angle Quarter = Angle.Deg( 90 );
        public static readonly Angle Eighth  = Angle.Deg( 45 );
        /// <summary>
        /// These are the most negative and most positive degree counts a double can hold, not
        /// angular bounds.
        /// </summary>
        public static readonly Angle MinValue = Angle.Deg( double.MinValue );
        public static readonly Angle MaxValue = Angle.Deg( double.MaxValue );

        public double Degrees => _degrees;
        public double Radians => Deg2Rad(_degrees);
        public static Angle Deg(double degrees) => new Angle(degrees);
        public static Angle Rad(double radians) => new Angle(Angle.Rad2Deg(radians));

        /// <summary>
        /// Conversions are plain scaling with no normalization, e.g. Deg2Rad(180) is π and
        /// Rad2Deg(3π) is 540.
        /// </summary>
        public static double Rad2Deg(double radians) => radians * 180f / Math.PI;
        public static double Deg2Rad(double degrees) => degrees * Math.PI / 180f;
        /// <summary>
        /// Because this goes through ==, it is also true for -0°.
        /// </summary>
        public bool IsZero => this == Zero;
        public Angle Abs => Angle.Deg(Math.Abs(_degrees));
        /// <summary>
        /// Adding 360 before the second modulo turns C#'s sign-keeping remainder into a
        /// non-negative one: -90 gives (-90 + 360) % 360 = 270, and 725 gives (5 + 360) % 360 = 5.
        /// </summary>
        public Angle Wrapped => Angle.Deg((_degrees % 360 + 360) % 360);
        public int Sign => Math.Sign(_degrees);

        /// <summary>
        /// The result is never negative and is not reduced modulo 360, so 350° and 10° differ by
        /// 340°, not 20°.
        /// </summary>
        public Angle AbsDiff(Angle other) => Deg(Math.Abs(other.Degrees - _degrees));

        /// <summary>
        /// Both use LINQ with the IComparable ordering and throw on an empty array.
        /// </summary>
        public static Angle Max(params Angle[] angles) => angles.Max();
        public static Angle Min(params Angle[] angles) => angles.Min();
        /// <summary>
        /// On equal magnitudes both return b, so AbsMax(-30°, 30°) is 30° and AbsMax(30°, -30°) is
        /// -30°.
        /// </summary>
        public static Angle AbsMax(Angle a, Angle b) => ((a.Abs > b.Abs) ? a : b);
        public static Angle AbsMin(Angle a, Angle b) => ((a.Abs < b.Abs) ? a : b);

        #region Equatable

        /// <summary><see cref="IComparable{T}.CompareTo(T)"/></summary>
        public int CompareTo(Angle other) => _degrees.CompareTo(other._degrees);

        public override string ToString() => _degrees.ToString();
        public string ToString(string formatString, CultureInfo cultureInfo) => _degrees.ToString(formatString, cultureInfo);

        /// <summary><see cref="IEquatable{T}.Equals(T)"/></summary>
        public bool Equals(Angle other) => CompareTo(other) == 0;

        #region Overrides of ValueType

        /// <summary>
        /// Only a boxed Angle can compare equal, and a plain double holding the same degrees does
        /// not.
        /// </summary>
        public override bool Equals(object other) { if (other == null || GetType() != other.GetType()) return false; return CompareTo((Angle)other) == 0; }
        public override int GetHashCode() => _degrees.GetHashCode();

        #endregion

        #endregion

        #region Operators

        public static bool operator ==( Angle x, Angle y ) { return x.CompareTo( y ) == 0; }
        public static bool operator !=( Angle x, Angle y ) { return !( x == y ); }

        public static bool operator >( Angle x, Angle y )  { return x.CompareTo( y ) ==  1; }
        public static bool operator <( Angle x, Angle y )  { return x.CompareTo( y ) == -1; }

        public static bool operator >=( Angle x, Angle y ) { return x.CompareTo( y ) >= 0; }
        public static bool operator <=( Angle x, Angle y ) { return x.CompareTo( y ) <= 0; }

        /// <summary>
        /// Results are built from raw degrees and never wrapped, so 350° + 20° is 370°.
        /// </summary>
        public static Angle operator +( Angle x, Angle y ) { return new Angle( x._degrees + y._degrees ); }
        public static Angle operator -( Angle x, Angle y ) { return new Angle( x._degrees - y._degrees ); }
        public static Angle operator -( Angle a ) { return new Angle( -a._degrees ); }

        public static Angle operator *( Angle a, double x ) { return new Angle( a._degrees * x ); }
        public static Angle operator *( double x, Angle a ) { return new Angle( a._degrees * x ); }

        /// <summary>The ratio of two angles as scalar</summary>
        public static double operator /( Angle x, Angle y ) { return x._degrees / y._degrees; }

        /// <summary>return: angle</summary>
        public static Angle operator /( Angle a, double x ) { return new Angle( a._degrees / x ); }

        #endregion
    }
}
