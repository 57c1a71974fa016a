// Plain stand-in for the unavailable engine: core value types and helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Engine
{
    #region TTime

    // A span of time in whole milliseconds; the default value is zero time.
    public struct TTime
    {
        private int mMilliseconds;

        private TTime(int milliseconds)
        {
            mMilliseconds = milliseconds;
        }

        public static TTime Zero { get { return new TTime(0); } }
        public float FloatSeconds { get { return mMilliseconds / 1000f; } }
        public int IntSeconds { get { return mMilliseconds / 1000; } }
        public int Milliseconds { get { return mMilliseconds; } }

        public static TTime FromMilliseconds(int milliseconds)
        {
            return new TTime(milliseconds);
        }

        public void Clear()
        {
            mMilliseconds = 0;
        }

        // Negative times show as zero.
        public void GetAsStopWatch(out int minutes, out int seconds, out int fraction)
        {
            int ms = Math.Max(mMilliseconds, 0);
            minutes = ms / 60000;
            seconds = (ms / 1000) % 60;
            fraction = (ms % 1000) / 10;
        }

        // Overwrites five characters "MM:SS" from startIndex; appends if the text is too short.
        public void GetAsStopWatch(StringBuilder text, int startIndex)
        {
            GetAsStopWatch(out int minutes, out int seconds, out int fraction);
            CStringHelper.PutChar(text, startIndex, (char)('0' + minutes / 10));
            CStringHelper.PutChar(text, startIndex + 1, (char)('0' + minutes % 10));
            CStringHelper.PutChar(text, startIndex + 2, ':');
            CStringHelper.PutChar(text, startIndex + 3, (char)('0' + seconds / 10));
            CStringHelper.PutChar(text, startIndex + 4, (char)('0' + seconds % 10));
        }

        public static TTime operator +(TTime a, TTime b) { return new TTime(a.mMilliseconds + b.mMilliseconds); }
        public static bool operator >(TTime a, TTime b) { return a.mMilliseconds > b.mMilliseconds; }
        public static bool operator <(TTime a, TTime b) { return a.mMilliseconds < b.mMilliseconds; }
        public static bool operator >=(TTime a, TTime b) { return a.mMilliseconds >= b.mMilliseconds; }
        public static bool operator <=(TTime a, TTime b) { return a.mMilliseconds <= b.mMilliseconds; }
    }

    #endregion

    #region TVector2

    public struct TVector2
    {
        public float X;
        public float Y;

        public TVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length { get { return MathF.Sqrt(X * X + Y * Y); } }

        public static TVector2 operator -(TVector2 a, TVector2 b) { return new TVector2(a.X - b.X, a.Y - b.Y); }
    }

    #endregion

    #region TVector3

    public struct TVector3
    {
        public float X;
        public float Y;
        public float Z;

        public TVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static TVector3 Zero { get { return new TVector3(0f, 0f, 0f); } }
        public float Length { get { return MathF.Sqrt(X * X + Y * Y + Z * Z); } }
        public bool IsZero { get { return X == 0f && Y == 0f && Z == 0f; } }

        // Heading in the XZ plane: 0 along +Z, 90 degrees along +X (see TAngle.GetDirectionXZ).
        public TAngle AngleXZ { get { return new TAngle(MathF.Atan2(X, Z), TAngle.EUnits.Radians); } }

        // A zero vector stays zero.
        public TVector3 GetNormalized()
        {
            float length = Length;
            return length > 0f ? this * (1f / length) : Zero;
        }

        public void Normalize()
        {
            this = GetNormalized();
        }

        public TVector3 Cross(TVector3 other)
        {
            return new TVector3(
                Y * other.Z - Z * other.Y,
                Z * other.X - X * other.Z,
                X * other.Y - Y * other.X);
        }

        public TVector3 Lerp(TVector3 target, float amount)
        {
            return this + (target - this) * amount;
        }

        public static TVector3 operator +(TVector3 a, TVector3 b) { return new TVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static TVector3 operator -(TVector3 a, TVector3 b) { return new TVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static TVector3 operator *(TVector3 v, float scale) { return new TVector3(v.X * scale, v.Y * scale, v.Z * scale); }
    }

    #endregion

    #region TMatrix

    // A world transform: only its translation and its forward vector are kept.
    public struct TMatrix
    {
        public static TMatrix Identity
        {
            get { return new TMatrix { Forward = new TVector3(0f, 0f, -1f) }; }
        }

        public TVector3 Translation { get; private set; }
        public TVector3 Forward { get; private set; }

        public static TMatrix CreateWorld(TVector3 position, TVector3 forward)
        {
            return new TMatrix { Translation = position, Forward = forward.GetNormalized() };
        }
    }

    #endregion

    #region TAngle

    // An angle kept in radians. Heading convention: 0 points along +Z, 90 degrees along +X.
    public struct TAngle
    {
        public enum EUnits { Degrees, Radians }

        private float mRadians;

        public TAngle(float value, EUnits units)
        {
            mRadians = units == EUnits.Degrees ? value * (MathF.PI / 180f) : value;
        }

        // Signed difference to - from, in (-180, 180] degrees.
        public static TAngle GetShortestDistance(TAngle from, TAngle to)
        {
            return new TAngle(WrapSigned((to.mRadians - from.mRadians) * (180f / MathF.PI)), EUnits.Degrees);
        }

        // [0, 360) when positiveRange, (-180, 180] otherwise.
        public float ToDegrees(bool positiveRange)
        {
            float degrees = mRadians * (180f / MathF.PI);
            if (positiveRange)
            {
                degrees %= 360f;
                if (degrees < 0f)
                {
                    degrees += 360f;
                }
                return degrees >= 360f ? 0f : degrees;
            }
            return WrapSigned(degrees);
        }

        // Unit vector (sin a, 0, cos a).
        public TVector3 GetDirectionXZ()
        {
            return new TVector3(MathF.Sin(mRadians), 0f, MathF.Cos(mRadians));
        }

        private static float WrapSigned(float degrees)
        {
            degrees %= 360f;
            if (degrees > 180f)
            {
                degrees -= 360f;
            }
            else if (degrees <= -180f)
            {
                degrees += 360f;
            }
            return degrees;
        }
    }

    #endregion

    #region TColor

    public struct TColor
    {
        public TColor(float r, float g, float b, float a)
        {
        }
    }

    #endregion

    #region CMath

    public static class CMath
    {
        public const float LargeFloat = 1e30f;

        // Fixed seed so that runs are deterministic.
        private static readonly Random sRandom = new Random(12345);

        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Abs(float value) { return value < 0f ? -value : value; }
        public static int Sign(float value) { return value > 0f ? 1 : (value < 0f ? -1 : 0); }

        // In [0, 1): 24 random bits, so the float never rounds up to 1.
        public static float GetRandomFloat()
        {
            return sRandom.Next(1 << 24) / (float)(1 << 24);
        }
    }

    #endregion

    #region CStringHelper

    // The digit helpers overwrite characters in place and append only when the text is too short.
    public static class CStringHelper
    {
        public static string[] SplitCommaSeparated(string text, bool trim)
        {
            return Split(text, ',', trim);
        }

        public static string[] SplitSpaceSeparated(string text, bool trim)
        {
            return Split(text, ' ', trim);
        }

        // 0 when the text is not an integer.
        public static int StringToInt(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        // The field runs from startIndex to the end of the text: the last digit goes on the text's
        // last character (CPlayerDisplay passes the score label's whole text with startIndex 0, so
        // the label's preset width is the field width). The rest of the field is filled with '0' or
        // ' '. A number wider than the field grows the text, so no digit is lost.
        public static void CopyNumberDigitsRightAlign(int number, StringBuilder text, int startIndex, bool fillWithZeros)
        {
            startIndex = Math.Max(startIndex, 0);
            int width = CountChars(number);
            int end = Math.Max(text.Length, startIndex + width);
            for (int i = startIndex; i < end - width; ++i)
            {
                PutChar(text, i, fillWithZeros ? '0' : ' ');
            }
            int position = end - width;
            WriteNumber(number, text, ref position);
        }

        public static void CopyNumberDigitsLeftAlign(int number, StringBuilder text, ref int position)
        {
            position = Math.Max(position, 0);
            WriteNumber(number, text, ref position);
        }

        public static void FillString(char fill, StringBuilder text, int startIndex)
        {
            for (int i = Math.Max(startIndex, 0); i < text.Length; ++i)
            {
                text[i] = fill;
            }
        }

        #region Auxiliary Methods

        private static string[] Split(string text, char separator, bool trim)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;
            if (trim)
            {
                options |= StringSplitOptions.TrimEntries;
            }
            return text.Split(separator, options);
        }

        // Number of characters of the number, minus sign included.
        private static int CountChars(int number)
        {
            return (number < 0 ? 1 : 0) + CountDigits(Math.Abs((long)number));
        }

        private static int CountDigits(long value)
        {
            int count = 1;
            for (; value >= 10; value /= 10)
            {
                ++count;
            }
            return count;
        }

        // Writes the number at position without allocating and moves position past it.
        private static void WriteNumber(int number, StringBuilder text, ref int position)
        {
            long value = number;
            if (value < 0)
            {
                PutChar(text, position++, '-');
                value = -value;
            }
            int count = CountDigits(value);
            for (int i = count - 1; i >= 0; --i)
            {
                PutChar(text, position + i, (char)('0' + value % 10));
                value /= 10;
            }
            position += count;
        }

        // Overwrites the character at index, or appends (padding with spaces) past the end.
        internal static void PutChar(StringBuilder text, int index, char c)
        {
            while (text.Length <= index)
            {
                text.Append(' ');
            }
            text[index] = c;
        }

        #endregion
    }

    #endregion

    #region CArray

    public class CArray<T>
    {
        private readonly List<T> mItems = new List<T>();

        public int Size { get { return mItems.Count; } }

        public void Add(T item)
        {
            mItems.Add(item);
        }

        public T Get(int index)
        {
            return mItems[index];
        }

        internal void Clear()
        {
            mItems.Clear();
        }
    }

    #endregion

    #region CPropertyParser

    // "Name=Value" pairs separated by ';', whitespace around names and values ignored; a later pair wins, entries
    // without '=' are ignored.
    public class CPropertyParser
    {
        private readonly Dictionary<string, string> mProperties = new Dictionary<string, string>();

        public CPropertyParser(string properties)
        {
            if (string.IsNullOrEmpty(properties))
            {
                return;
            }
            foreach (string entry in properties.Split(';'))
            {
                int equals = entry.IndexOf('=');
                string name = equals < 0 ? "" : entry.Substring(0, equals).Trim();
                if (name.Length > 0)
                {
                    mProperties[name] = entry.Substring(equals + 1).Trim();
                }
            }
        }

        // False when absent.
        public bool GetBoolProperty(string name)
        {
            return GetStringProperty(name) == "true";
        }

        // Null when absent.
        public string GetStringProperty(string name)
        {
            string value;
            return name != null && mProperties.TryGetValue(name, out value) ? value : null;
        }
    }

    #endregion
}
